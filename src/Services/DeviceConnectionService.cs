/*
 * Posts a device connection record as JSON with the active user's bearer token and reports the
 * outcome as text. Any success status gives success. Otherwise it returns the message field of the
 * JSON error body, or the HTTP reason phrase when that body is not valid JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using QuataTix.Helpers;
using QuataTix.Models;

namespace QuataTix.Services
{
    public class DeviceConnectionService
    {
        public async Task<string> SubmitConnection(DeviceConnectionModel connection)
        {
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "deviceconnections/submit");
            // The model is serialized here, before the request is sent, so changes made to it
            // during the call are not sent.
            var _apiContent = new StringContent(JsonConvert.SerializeObject(connection), Encoding.UTF8, "application/json");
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
                // A JSON body without a message field gives null here, not the reason phrase.
                return (string)dynObj["message"];
            }
            catch (JsonReaderException)
            {
                return _apiResponse.ReasonPhrase;
            }
        }
    }
}
