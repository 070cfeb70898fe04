/*
 * Sends a notification's acknowledgement state to the API and returns the notification list the
 * server sends back. The body is built from the notification's Id, the acknowledged flag and a
 * device type number, then posted as JSON with the active user's bearer token.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using QuataTix.Helpers;
using QuataTix.Models;

namespace QuataTix.Services
{
    public static class NotificationsService
    {
        public static async Task<List<NotificationModel>> SubmitAcknowledgement(NotificationModel notification, bool isAcknowledged, int device)
        {
            var apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "notifications/submit-acknowledgement");
            var acknowledgement = new NotificationSubmitAcknowledgementModel();
            acknowledgement.IsAcknowledged = isAcknowledged;
            // Only Id is read from the notification, so a null notification throws here before any
            // request is made.
            acknowledgement.AcknowledgementId = notification.Id;
            acknowledgement.DeviceTypeId = device;

            // send the change to the server
            HttpResponseMessage apiResponse;
            using (var apiClient = new HttpClient())
            {
                apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                var content = new StringContent(JsonConvert.SerializeObject(acknowledgement), Encoding.UTF8, "application/json");
                apiResponse = await apiClient.PostAsync(apiRequestUri, content);
            }

            if (apiResponse.IsSuccessStatusCode)
            {
                var result = await apiResponse.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<NotificationModel>>(result);
            }
            else
            {
                // Any non-success status gives null, so callers need a null check rather than an
                // empty-list check.
                return null;
            }
        }
    }
}
