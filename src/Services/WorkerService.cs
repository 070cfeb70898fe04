/*
 * Calls worker endpoints for the signed-in user: posting a GPS reading, toggling automatic
 * check-in, and fetching the current worker's profile. Each method first returns null or false
 * when there is no active user or environment, so calling it before login does not throw. Every
 * other failure, whether a non-success status, a network error or unreadable JSON, folds into that
 * same null or false. Callers therefore cannot tell a failure apart from a genuine false or an
 * empty result.
 */
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using QuataTix.Helpers;
using QuataTix.Models;
using Newtonsoft.Json;
using QuataTix.Models.Workers;

namespace QuataTix.Services
{
    public static class WorkerService
    {
        /// <summary>
        /// Record a GPS cordinates.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static async Task<WorkerGpsReturnModel> CreateGps(WorkerGpsSubmitModel data)
        {
            try
            {
                // Returns before building anything, since the URL cannot be made without the
                // environment.
                if (SxAppConfig.ActiveUser == null || SxAppConfig.ActiveUser.Environment == null)
                {
                    return null;
                }

                // The GPS model is serialized whole as the JSON body.
                var jsonData = JsonConvert.SerializeObject(data);
                var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

                var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"workers/gps");

                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                    var formContent = await client.PostAsync(endpoint, content);
                    if (formContent.IsSuccessStatusCode)
                    {
                        var responseString = await formContent.Content.ReadAsStringAsync();

                        // The server's reply is parsed into WorkerGpsReturnModel; a body of JSON
                        // null also yields null.
                        return JsonConvert.DeserializeObject<WorkerGpsReturnModel>(responseString);
                    }

                    // A non-success status gives null, the same value as the missing-user case
                    // above.
                    return null;
                }
            }
            catch
            {
                // This bare catch also covers deserialization errors, so a malformed reply looks
                // like no reply.
                return null;
            }
        }

        /// <summary>
        /// Toggle auto check-in setting.
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> ToggleAutoCheckIn()
        {
            try
            {
                // Without an active user and environment, false is returned without any request.
                if (SxAppConfig.ActiveUser == null || SxAppConfig.ActiveUser.Environment == null)
                {
                    return false;
                }

                // A GET to this endpoint performs the toggle; no body is sent.
                var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"workers/gps/auto");

                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                    var formContent = await client.GetAsync(endpoint);
                    if (formContent.IsSuccessStatusCode)
                    {
                        var responseString = await formContent.Content.ReadAsStringAsync();
                        // The body is parsed as a JSON boolean and returned, so "true" gives true
                        // and "false" gives false.
                        return JsonConvert.DeserializeObject<bool>(responseString);
                    }

                    // false here stands both for a server answer of false and for a failed
                    // request.
                    return false;
                }
            }
            catch
            {
                // Exceptions also give false.
                return false;
            }
        }

        /// <summary>
        /// Get current Worker.
        /// </summary>
        /// <returns></returns>
        public static async Task<WorkerReadModel> GetCurrent()
        {
            try
            {
                // Returns null early when there is no active user or environment.
                if (SxAppConfig.ActiveUser == null || SxAppConfig.ActiveUser.Environment == null)
                {
                    return null;
                }

                // The current worker is resolved from the Bearer token, so no worker id appears in
                // the URL.
                var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"workers/current-worker");

                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                    var formContent = await client.GetAsync(endpoint);
                    if (formContent.IsSuccessStatusCode)
                    {
                        var responseString = await formContent.Content.ReadAsStringAsync();
                        // A body of JSON null deserializes to null as well.
                        return JsonConvert.DeserializeObject<WorkerReadModel>(responseString);
                    }

                    // A non-success status, including an expired token, yields null, the same as
                    // the missing-user case.
                    return null;
                }
            }
            catch
            {
                // Any exception also yields null.
                return null;
            }
        }
    }
}
