/*
 * Fetches the client list for the signed-in user. It builds the URL from the active user's
 * environment, sends a GET with that user's bearer token and deserializes a success response into
 * client models.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using QuataTix.Helpers;
using QuataTix.Models;
using Xamarin.Forms;

namespace QuataTix.Services
{
    public static class ClientsService
    {
        public static async Task<List<ClientModel>> GetList()
        {
            // READ CLIENTS
            var _apiRequestUri = new System.Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "clients");
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                // GetAsync buffers the body by default, so it can still be read after the client
                // has been disposed.
                var resultValue = await _apiResponse.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<ClientModel>>(resultValue);
            }
            else
            {
                // Any non-success status gives null rather than an empty list.
                return null;
            }
        }
    }
}
