/*
 * Holds paging, sort, search and date-filter state for a notification list and posts a request to
 * the notifications endpoint. Every property goes through SetProperty, which notifies only on an
 * actual change. GetNotifications does not read these properties; it serializes the request model
 * it is given as JSON. It posts that body with the active user's bearer token and returns the
 * deserialized list, or null on a non-success status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Services;
using QuataTix.Services.Auth;
using Xamarin.Forms;


namespace QuataTix.ViewModels.Columns
{
    public class NotificationsColumnViewModel: BindableObject, INotifyPropertyChanged
    {
        /// <summary>
        /// No constructor sets these, so Page and PageSize start at 0, the strings at null and both
        /// dates at DateTime.MinValue.
        /// </summary>
        private bool _IsAscending;
        private int _pageSize;
        private int _page;
        private string _searched;
        private string _notificationFilter;
        private DateTime _notificationsFromDate;
        private DateTime _notificationsToDate;

        public bool IsAscending
        {
            get => _IsAscending;
            set => this.SetProperty(ref _IsAscending, value);
        }

        public int PageSize
        {
            get => _pageSize;
            set => this.SetProperty(ref _pageSize, value);
        }

        public int Page
        {
            get => _page;
            set => this.SetProperty(ref _page, value);
        }
        
        public string Searched
        {
            get => _searched; 
            set => this.SetProperty(ref _searched, value);
        }

        public string NotificationFilter
        {
            get => _notificationFilter; 
            set => this.SetProperty(ref _notificationFilter, value);
        }

        public DateTime NotificationsFromDate
        {
            get => _notificationsFromDate;
            set => this.SetProperty(ref _notificationsFromDate, value);
        }

        public DateTime NotificationsToDate
        {
            get => _notificationsToDate;
            set => this.SetProperty(ref _notificationsToDate, value);
        }

        /// <summary>
        /// object.Equals gives value comparison for the strings, ints and DateTimes used here, so
        /// re-setting the same date raises no change.
        /// </summary>
        bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public async Task<List<NotificationModel>> GetNotifications(NotificationPostRequestModel postRequest)
        {
            Uri uri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "notifications");

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);

                // The body is the JSON form of postRequest, encoded as UTF-8 with content type
                // application/json.
                var content = new StringContent(JsonConvert.SerializeObject(postRequest), System.Text.Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<List<NotificationModel>>(await response.Content.ReadAsStringAsync());
                }

                // A failed status yields null, not an empty list, so callers must check before
                // using the result.
                return null;
            }
        }
    }
}
