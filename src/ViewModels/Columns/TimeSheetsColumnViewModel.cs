/*
 * Keeps the page size, page number and time-sheet type of a time-sheet column as bindable
 * properties and loads time-sheet lists. GetWorkerTimeSheets calls the paged endpoint itself with
 * the current settings, while GetWeeks and Read hand off to TimeSheetsService. Setters notify only
 * on change, through SetProperty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Models.Helpers;
using QuataTix.Models.TimeSheets;
using QuataTix.Services;
using Xamarin.Forms;

namespace QuataTix.ViewModels.Columns
{
    public class TimeSheetsColumnViewModel : BindableObject, INotifyPropertyChanged
    {
        public int PageSize
        {
            get { return _pageSize; }
            set { SetProperty(ref _pageSize, value); }
        }

        public int Page
        {
            get { return _page; }
            set { SetProperty(ref _page, value); }
        }

        public string TimeSheetType
        {
            get { return _timeSheetType; }
            set { SetProperty(ref _timeSheetType, value); }
        }

        /// <summary>
        /// Each default goes through its setter, so PageSize, Page and TimeSheetType each raise a
        /// change notice during construction.
        /// </summary>
        public TimeSheetsColumnViewModel()
        {
            PageSize = 10;
            Page = 1;
            TimeSheetType = "open";
        }

        public async Task<List<TimeSheetListModel>> GetWorkerTimeSheets()
        {
            // Reads the backing fields, so the current type, size and page are used. The defaults
            // give time-sheets/paged/open/10/1.
            var _apiRequestUri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "time-sheets/paged/" + _timeSheetType + "/" + _pageSize + "/" + _page);
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            if (_apiResponse.IsSuccessStatusCode)
            {
                var resultValue = await _apiResponse.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<TimeSheetListModel>>(resultValue);
            }
            // Any non-success status returns null instead of an empty list.
            return null;
        }

        public async Task<List<TimeSheetWeekReadModel>> GetWeeks(int statusId)
        {
            // GetWeeks and Read pass their arguments straight to TimeSheetsService and return its
            // result unchanged.
            return await TimeSheetsService.GetWeeks(statusId);
        }

        public async Task<List<TimeSheetListModel>> Read(ReadModel readModel)
        {
            return await TimeSheetsService.Read(readModel);
        }

        /// <summary>
        /// Equals on the boxed values decides whether to notify, so setting the same value again
        /// raises nothing and returns false.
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

        private int _pageSize;
        private int _page;
        private string _timeSheetType;
    }
}
