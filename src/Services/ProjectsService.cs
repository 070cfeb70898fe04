/*
 * Wraps the project endpoints: simple project lists for a client, the other-activity list, and
 * creating and updating a project. Every call builds its URL from the active user's environment
 * and sends the bearer token on a new HttpClient. Reads return the deserialized list, or null on a
 * non-success status. Create and update post the project as JSON and return success, the error
 * body's message field, or the reason phrase. A shared list of completion values sits alongside
 * the calls.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using QuataTix.Helpers;
using QuataTix.Models;

namespace QuataTix.Services
{
    public static class ProjectsService
    {
        public static async Task<List<SimpleProjectModel>> GetClientProjects(int clientId)
        {
            // READ PROJECTS

            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "projects/get-simple-list-by-client/" + clientId);
            // The client id is appended to the path, so a client id of 7 requests
            // projects/get-simple-list-by-client/7.
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                var resultValue = await _apiResponse.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<SimpleProjectModel>>(resultValue);
            }
            else
            {
                // Any non-success status gives null, so callers tell failure from an empty list by
                // a null check.
                return null;
            }
        }

        /// <summary>
        /// Takes no parameters; the result depends only on the active user's token and environment.
        /// </summary>
        public static async Task<List<OtherActivityModel>> GetOtherActivities()
        {
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "projects/get-other-activities");
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                var resultValue = await _apiResponse.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<OtherActivityModel>>(resultValue);
            }
            else
            {
                return null;
            }
        }

        public static async Task<string> CreateProject(ProjectSubmitModel project)
        {
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "projects/create");
            // The project is serialized before the request, so changes made to it during the call
            // are not sent.
            var _apiContent = new StringContent(JsonConvert.SerializeObject(project), Encoding.UTF8, "application/json");
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.PostAsync(_apiRequestUri, _apiContent);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                // Any 2xx status counts as success, and the body is not read.
                return ("success");
            }
            var resultValue = await _apiResponse.Content.ReadAsStringAsync();
            try
            {
                var dynObj = JObject.Parse(resultValue);
                // An error body that is a JSON object gives its message field, or null when that
                // field is absent.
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
        /// Update uses POST, not PUT, at projects/update. It sends the same JSON body shape and
        /// returns the same result texts as CreateProject.
        /// </summary>
        public static async Task<string> UpdateProject(ProjectSubmitModel project)
        {
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "projects/update");
            var _apiContent = new StringContent(JsonConvert.SerializeObject(project), Encoding.UTF8, "application/json");
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.PostAsync(_apiRequestUri, _apiContent);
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

        /// <summary>
        /// Holds 21 entries: 1, then 5 to 100 in steps of 5. They are stored as text, so any
        /// numeric use needs a parse. As a public static list, any change to it is seen by every
        /// reader.
        /// </summary>
        public static List<string> CompletionValues = new List<string>() { "1", "5", "10", "15", "20", "25", "30", "35", "40", "45", "50", "55", "60", "65", "70", "75", "80", "85", "90", "95", "100" };
    }
}
