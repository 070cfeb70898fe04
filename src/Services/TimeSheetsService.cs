/*
 * Wraps the time-sheet REST endpoints for the signed-in worker: creating and updating daily sheets
 * and their detail records, checking in and out, submitting a day for approval, and reading weeks,
 * paged lists, one day's check-in/out and locations. Every call builds its URL from
 * SxAppConfig.ActiveUser.Environment and sends ActiveUser.Token as a Bearer header, so a user must
 * be signed in through Authentication first. The write methods return "success" or the server's
 * error text and let exceptions, including a null ActiveUser, propagate. The read methods catch
 * errors and return an empty list or null instead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Models.Helpers;
using QuataTix.Models.TimeSheets;

namespace QuataTix.Services
{
    public static class TimeSheetsService
    {
        /// <summary>
        /// Create a new timesheet
        /// </summary>
        /// <param name="timeSheet"></param>
        /// <returns></returns>
        public static async Task<string> CreateDailyTimeSheet(TimeSheetListSubmitModel timeSheet)
        {
            // POST to time-sheets creates the sheet; the serialized TimeSheetListSubmitModel is
            // the whole request body.
            var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheets");
            var jsonData = JsonConvert.SerializeObject(timeSheet);
            var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

            // The client is disposed when the method leaves this block, which happens only after
            // the error body, if any, has been read.
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                var formContent = await client.PostAsync(endpoint, content);
                if (formContent.IsSuccessStatusCode)
                {
                    return "success";
                }
                // On failure the body is read as JSON carrying a "message" field, and that text is
                // returned so callers can tell it apart from "success".
                var responseString = await formContent.Content.ReadAsStringAsync();
                try
                {
                    // If the body is a JSON object without a "message" field, the indexer gives
                    // null and the cast returns null, so callers can receive null instead of error
                    // text.
                    var obj = JObject.Parse(responseString);
                    return (string)obj["message"];
                }
                catch (JsonReaderException)
                {
                    // A body that is not valid JSON, such as an HTML error page, falls back to the
                    // HTTP reason phrase, for example "Bad Request" for status 400.
                    return formContent.ReasonPhrase;
                }
            }
        }

        /// <summary>
        /// Update timesheet
        /// </summary>
        /// <param name="timeSheet"></param>
        /// <returns></returns>
        public static async Task<string> UpdateDailyTimeSheet(TimeSheetListSubmitModel timeSheet)
        {
            // Same URL and body as CreateDailyTimeSheet; only the HTTP verb differs, PUT instead
            // of POST.
            var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheets");
            var jsonData = JsonConvert.SerializeObject(timeSheet);
            var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                var formContent = await client.PutAsync(endpoint, content);
                if (formContent.IsSuccessStatusCode)
                {
                    return "success";
                }
                // Failure handling matches CreateDailyTimeSheet: the server's "message" text, null
                // when that field is absent, or the reason phrase for a non-JSON body.
                var responseString = await formContent.Content.ReadAsStringAsync();
                try
                {
                    var obj = JObject.Parse(responseString);
                    return (string)obj["message"];
                }
                catch (JsonReaderException)
                {
                    return formContent.ReasonPhrase;
                }
            }
        }

        /// <summary>
        /// Create a time-sheet record.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public static async Task<string> CreateTimeSheetRecord(TimeSheetRecordSubmitModel record)
        {
            // Detail records go to time-sheet-details, a separate resource from the daily sheet at
            // time-sheets; POST creates one record.
            var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheet-details");
            var jsonData = JsonConvert.SerializeObject(record);
            var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                var formContent = await client.PostAsync(endpoint, content);
                if (formContent.IsSuccessStatusCode)
                {
                    return "success";
                }
                // A failed create returns the server's "message" text so the caller can show why
                // the record was refused.
                var responseString = await formContent.Content.ReadAsStringAsync();
                try
                {
                    var obj = JObject.Parse(responseString);
                    return (string)obj["message"];
                }
                catch (JsonReaderException)
                {
                    return formContent.ReasonPhrase;
                }
            }
        }

        /// <summary>
        /// Update time-sheet record.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public static async Task<string> UpdateTimeSheetRecord(TimeSheetRecordSubmitModel record)
        {
            // Same URL and record model as CreateTimeSheetRecord, sent with PUT to update instead
            // of create.
            var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheet-details");
            var jsonData = JsonConvert.SerializeObject(record);
            var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                var formContent = await client.PutAsync(endpoint, content);
                if (formContent.IsSuccessStatusCode)
                {
                    return "success";
                }
                // Returns the server's "message", null if the JSON object lacks it, or the reason
                // phrase when the body is not JSON.
                var responseString = await formContent.Content.ReadAsStringAsync();
                try
                {
                    var obj = JObject.Parse(responseString);
                    return (string)obj["message"];
                }
                catch (JsonReaderException)
                {
                    return formContent.ReasonPhrase;
                }
            }
        }

        /// <summary>
        /// Check-in Worker.
        /// </summary>
        /// <param name="timeSheetCheck"></param>
        /// <returns></returns>
        public static async Task<string> CheckInOut(TimeSheetCheckSubmitModel timeSheetCheck)
        {
            // Check-in and check-out share one endpoint; this method does not tell them apart, so
            // the submitted model alone decides which one the server records.
            var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheets/check-in-out");
            var jsonData = JsonConvert.SerializeObject(timeSheetCheck);
            var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                // POST records a new check, while UpdateCheckIn and UpdateCheckInOut use PUT on
                // the same URL to change an existing one.
                var formContent = await client.PostAsync(endpoint, content);
                if (formContent.IsSuccessStatusCode)
                {
                    return "success";
                }
                // The "message" field of a JSON error body, or the reason phrase for a non-JSON
                // body, becomes the return value.
                var responseString = await formContent.Content.ReadAsStringAsync();
                try
                {
                    var obj = JObject.Parse(responseString);
                    return (string)obj["message"];
                }
                catch (JsonReaderException)
                {
                    return formContent.ReasonPhrase;
                }
            }
        }

        /// <summary>
        /// Update check-in time.
        /// </summary>
        /// <param name="timeSheetCheck"></param>
        /// <returns></returns>
        public static async Task<string> UpdateCheckIn(TimeSheetCheckSubmitModel timeSheetCheck)
        {
            // Sends exactly the same request as UpdateCheckInOut, a PUT of the same model to the
            // same URL, so only the fields the caller fills in separate the two.
            var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheets/check-in-out");
            var jsonData = JsonConvert.SerializeObject(timeSheetCheck);
            var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

            using (HttpClient client = new HttpClient())
            {

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                var formContent = await client.PutAsync(endpoint, content);
                if (formContent.IsSuccessStatusCode)
                {
                    return "success";
                }
                // Failure text comes from the JSON "message" field, falling back to the reason
                // phrase when the body does not parse.
                var responseString = await formContent.Content.ReadAsStringAsync();
                try
                {
                    var obj = JObject.Parse(responseString);
                    return (string)obj["message"];
                }
                catch (JsonReaderException)
                {
                    return formContent.ReasonPhrase;
                }
            }
        }

        /// <summary>
        /// Update check-in/out time.
        /// </summary>
        /// <param name="timeSheetCheck"></param>
        /// <returns></returns>
        public static async Task<string> UpdateCheckInOut(TimeSheetCheckSubmitModel timeSheetCheck)
        {
            // PUT to the shared check-in-out endpoint; identical in request and result handling to
            // UpdateCheckIn.
            var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheets/check-in-out");
            var jsonData = JsonConvert.SerializeObject(timeSheetCheck);
            var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                var formContent = await client.PutAsync(endpoint, content);
                if (formContent.IsSuccessStatusCode)
                {
                    return "success";
                }
                // A non-success reply yields the server's message, null when the JSON object has
                // none, or the reason phrase.
                var responseString = await formContent.Content.ReadAsStringAsync();
                try
                {
                    var obj = JObject.Parse(responseString);
                    return (string)obj["message"];
                }
                catch (JsonReaderException)
                {
                    return formContent.ReasonPhrase;
                }
            }

        }

        /// <summary>
        /// Submit for approval.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static async Task<string> SubmitForApproval(DateTime date)
        {
            // Only the date part is sent, as a four-digit year, two-digit month and two-digit day
            // joined by dashes, so any time of day on the input is dropped.
            var cleanDate = date.Date.ToString("yyyy-MM-dd");
            var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheets/submit-for-approval/{cleanDate}");

            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                // Submission is a GET with the date in the path and no request body.
                var formContent = await client.GetAsync(endpoint);
                if (formContent.IsSuccessStatusCode)
                {
                    return "success";
                }
                // The error text comes back the same way as in the other write methods, with the
                // reason phrase as fallback.
                var responseString = await formContent.Content.ReadAsStringAsync();
                try
                {
                    var obj = JObject.Parse(responseString);
                    return (string)obj["message"];
                }
                catch (JsonReaderException)
                {
                    return formContent.ReasonPhrase;
                }
            }
        }

        /// <summary>
        /// Get time sheeet weeks
        /// </summary>
        /// <param name="statusId"></param>
        /// <returns></returns>
        public static async Task<List<TimeSheetWeekReadModel>> GetWeeks(int statusId)
        {
            try
            {
                // statusId goes into the path unchanged; its range is not checked here.
                var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheets/weeks/{statusId}");

                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                    var formContent = await client.GetAsync(endpoint);
                    if (formContent.IsSuccessStatusCode)
                    {
                        var responseString = await formContent.Content.ReadAsStringAsync();

                        // A body of JSON null deserializes to null, so the result is not always a
                        // list.
                        return JsonConvert.DeserializeObject<List<TimeSheetWeekReadModel>>(responseString);
                    }

                    // A non-success status gives an empty list, which looks the same as a result
                    // with no weeks.
                    return new List<TimeSheetWeekReadModel>();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a null ActiveUser or malformed JSON, also becomes an
                // empty list.
                return new List<TimeSheetWeekReadModel>();
            }
        }

        /// <summary>
        /// Read with pagination with filters option
        /// </summary>
        /// <returns></returns>
        public static async Task<List<TimeSheetListModel>> Read(ReadModel readModel)
        {
            try
            {
                // Filters and paging are sent as the serialized ReadModel in a POST body rather
                // than in the URL.
                var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheets/read");
                var jsonData = JsonConvert.SerializeObject(readModel);
                var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

                using (HttpClient client = new HttpClient())
                {
                    // This inner catch handles only HttpRequestException, with an empty list; any
                    // other exception, such as malformed JSON or a null paged response, reaches
                    // the outer catch and yields null, so callers must handle both.
                    try
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                        var formContent = await client.PostAsync(endpoint, content);
                        if (formContent.IsSuccessStatusCode)
                        {
                            var responseString = await formContent.Content.ReadAsStringAsync();

                            var obj = JsonConvert.DeserializeObject<TimeSheetPaginationReadModel>(responseString);
                            // Only the Data member of the paged response is returned; its other
                            // members are discarded.
                            return obj.Data;
                        }

                        // A non-success status returns an empty list rather than null.
                        return new List<TimeSheetListModel>();
                    }
                    catch (HttpRequestException e)
                    {
                        return new List<TimeSheetListModel>();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for any non-network exception, including a null ActiveUser while the URL
                // is built.
                return null;
            }
        }

        /// <summary>
        /// Returns available check-in and out
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static async Task<TImeSheetCheckInOutReadModel> GetCheckInOut(DateTime dateTime)
        {
            try
            {
                // The date is reduced to year, month and day in the path, so any time on the input
                // is ignored.
                var cleanDate = dateTime.Date.ToString("yyyy-MM-dd");
                var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheets/check-in-out/{cleanDate}");

                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                    var formContent = await client.GetAsync(endpoint);
                    if (formContent.IsSuccessStatusCode)
                    {
                        var responseString = await formContent.Content.ReadAsStringAsync();

                        // Returns null when the body is JSON null.
                        return JsonConvert.DeserializeObject<TImeSheetCheckInOutReadModel>(responseString);
                    }
                }

                // A non-success status returns null, the same as an exception, so a null result
                // does not say which happened.
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Get all locations
        /// </summary>
        /// <returns></returns>
        public static async Task<List<TimeSheetLocationReadModel>> GetLocations()
        {
            try
            {
                // Locations are read with a plain authorized GET; no filtering is sent.
                var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"time-sheets/locations");

                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                    var formContent = await client.GetAsync(endpoint);
                    if (formContent.IsSuccessStatusCode)
                    {
                        var responseString = await formContent.Content.ReadAsStringAsync();

                        return JsonConvert.DeserializeObject<List<TimeSheetLocationReadModel>>(responseString);
                    }

                    // A non-success status returns an empty list, indistinguishable from having no
                    // locations.
                    return new List<TimeSheetLocationReadModel>();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed into an empty list as well.
                return new List<TimeSheetLocationReadModel>();
            }
        }

    }
}
