/*
 * Wraps the expense endpoints of the API: paged report lists, lookup lists, the kilometre rate,
 * reading one expense, and submitting, updating or sending a report for approval. Each call builds
 * its URL from the active user's environment, puts the bearer token on a new HttpClient and awaits
 * the response inside the using block. Reads return the deserialized body, or null on a
 * non-success status. Writes return the text success, the message field of a JSON error body, or
 * the reason phrase when that body is not JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using QuataTix.Helpers;
using QuataTix.Models;

namespace QuataTix.Services
{
    public static class ExpensesService
    {
        public static async Task<List<ExpenseReportModel>> GetExpenseReports(string type, int pageSize, int page)
        {
            // The values are appended as given. For type open, pageSize 10 and page 2 the query is
            // ?type=open&pageSize=10&page=2&sortReceiptsAscending=false, so receipts are never
            // requested in ascending order.
            var _apiRequestUrl = Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "expenses/paged?type=" + type + "&pageSize=" + pageSize + "&page=" + page + "&sortReceiptsAscending=false";
            var _apiRequestUri = new Uri(_apiRequestUrl);
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                // The response is awaited inside the using block, so the client stays alive until
                // the buffered response has arrived.
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                var resultValue = await _apiResponse.Content.ReadAsStringAsync();

                // Only the status is checked first; a success body that is not a JSON array of
                // reports makes DeserializeObject throw to the caller.
                return JsonConvert.DeserializeObject<List<ExpenseReportModel>>(resultValue);
            }
            else
            {
                // A non-success status gives null rather than an empty list, so callers need a
                // null check before iterating.
                return null;
            }
        }

        /// <summary>
        /// Fetches the expense type lookup list, with the same null-on-failure rule as the other
        /// reads.
        /// </summary>
        public static async Task<List<ExpenseTypeModel>> GetExpenseTypes()
        {
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "expense-types");
            HttpResponseMessage _apiResponse = null;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                var resultValue = await _apiResponse.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<ExpenseTypeModel>>(resultValue);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches the locale lookup list and returns null on a non-success status.
        /// </summary>
        public static async Task<List<ExpenseLocaleModel>> GetExpenseLocales()
        {
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "expense-locales");
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                var resultValue = await _apiResponse.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<ExpenseLocaleModel>>(resultValue);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches the payment source lookup list, deserialized from a JSON array of models.
        /// </summary>
        public static async Task<List<ExpensePaymentSourceModel>> GetExpensePaymentSources()
        {
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "expense-payment-sources");
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                var resultValue = await _apiResponse.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<ExpensePaymentSourceModel>>(resultValue);
            }
            else
            {
                return null;
            }
        }

        public static async Task<string> SubmitExpense(MultipartFormDataContent formData, bool isNewReport)
        {
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "expenses");

            // An existing report takes the form at expenses/entry; only a new report posts to
            // expenses.
            if (!isNewReport)
                _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "expenses/entry");

            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                // The multipart form is sent as the caller built it; this method adds only the
                // bearer header.
                _apiResponse = await _apiClient.PostAsync(_apiRequestUri, formData);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                // Any 2xx status counts as success, and the body is not read.
                return ("success");
            }
            var resultValue = await _apiResponse.Content.ReadAsStringAsync();
            try
            {
                // Error bodies are expected to be JSON objects with a message field; if that field
                // is missing, the result is null.
                var dynObj = JObject.Parse(resultValue);
                return (string)dynObj["message"];
            }
            catch (JsonReaderException)
            {
                // A body that fails to parse as JSON falls back to the reason phrase from the
                // status line.
                return _apiResponse.ReasonPhrase;
            }
        }

        /// <summary>
        /// The body is a bare JSON number, so a body of 0.25 gives 0.25. Null means the request
        /// failed, not that the rate is zero.
        /// </summary>
        public static async Task<decimal?> GetKilometerCalculationRate()
        {
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "expenses/get-kilometer-calculation-rate");
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                var resultValue = await _apiResponse.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<decimal>(resultValue);
            }
            else
            {
                return null;
            }
        }

        public static async Task<ExpenseEntrySubmitModel> GetExpense(int expenseId)
        {
            // The id is appended to the path, so an id of 42 requests expenses/42.
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "expenses/" + expenseId);
            HttpResponseMessage _apiResponse = null;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                var result = await _apiResponse.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<ExpenseEntrySubmitModel>(result);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a PUT to the same expenses/entry path that SubmitExpense posts to for existing
        /// reports. The result text follows the same rule: success, the message field, or the
        /// reason phrase.
        /// </summary>
        public static async Task<string> UpdateExpense(MultipartFormDataContent formData)
        {
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "expenses/entry");
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.PutAsync(_apiRequestUri, formData);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                return ("success");
            }
            var resultValue = await _apiResponse.Content.ReadAsStringAsync();
            try
            {
                var dynObj = JObject.Parse(resultValue);
                return (string)dynObj["message"];
            }
            catch (JsonReaderException)
            {
                return _apiResponse.ReasonPhrase;
            }
        }

        public static async Task<string> SubmitExpenseForApproval(int reportId)
        {
            // The report id goes in the path, and the request is a GET with no body. Success or
            // failure is reported as text, like the other writes.
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "expenses/submit-for-approval/" + reportId);
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                return ("success");
            }
            var resultValue = await _apiResponse.Content.ReadAsStringAsync();
            try
            {
                var dynObj = JObject.Parse(resultValue);
                return (string)dynObj["message"];
            }
            catch (JsonReaderException)
            {
                return _apiResponse.ReasonPhrase;
            }
        }
    }
}
