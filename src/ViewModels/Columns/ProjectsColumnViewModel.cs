/*
 * Keeps the type, sort order and paging of a projects column as bindable properties and loads the
 * matching project list from the API. Every setter goes through SetProperty, which raises a change
 * notice only when the value actually changes. GetProjects reads ProjectType,
 * SortOrderIsAscending, PageSize and Page at call time, so they must be set before the call.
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
using QuataTix.Services;
using Xamarin.Forms;

namespace QuataTix.ViewModels.Columns
{
    public class ProjectsColumnViewModel : BindableObject, INotifyPropertyChanged
    {
        public string ProjectType
        {
            get { return _projectType; }
            set { SetProperty(ref _projectType, value); }
        }

        public bool SortOrderIsAscending
        {
            get { return _sortOrderIsAscending; }
            set { SetProperty(ref _sortOrderIsAscending, value); }
        }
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

        public bool IsNewHighlighted
        {
            get { return _isNewHighlighted; }
            set { SetProperty(ref _isNewHighlighted, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        /// <summary>
        /// _projectType is set through the field, so it raises no change notice. The setters below
        /// notify for SortOrderIsAscending, PageSize and Page. IsNewHighlighted stays at its
        /// default value and raises none.
        /// </summary>
        public ProjectsColumnViewModel()
        {
            _projectType = "personal";
            SortOrderIsAscending = true;
            PageSize = 10;
            Page = 1;
            IsNewHighlighted = false;
        }

        public async Task<List<ProjectModel>> GetProjects()
        {
            var projectUrl = "";

            // The personal type ignores the paging fields. Subordinate and every other value,
            // including null, use the paged routes. For team, ascending, 10 per page and page 2,
            // the path is projects/paged/team/True/10/2/, because a bool concatenates as True.
            if (ProjectType == "personal")
                projectUrl = Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "projects/personal";
            else if (ProjectType == "subordinate")
                projectUrl = Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "projects/paged/subordinate/" + SortOrderIsAscending + "/" + PageSize + "/" + Page + "/";
            else
                projectUrl = Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + "projects/paged/team/" + SortOrderIsAscending + "/" + PageSize + "/" + Page + "/";

            var _apiRequestUri = new Uri(projectUrl);
            HttpResponseMessage _apiResponse;

            using (var _apiClient = new HttpClient())
            {
                _apiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                _apiResponse = await _apiClient.GetAsync(_apiRequestUri);
            }

            // The try covers only status handling and deserialization. A bad URL or a failed GET
            // above still throws to the caller, while a malformed success body gives null.
            try
            {
                if (_apiResponse.IsSuccessStatusCode)
                {
                    var resultValue = await _apiResponse.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<List<ProjectModel>>(resultValue);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the value differed and the notice was raised. CallerMemberName
        /// supplies the calling property's name.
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

        private string _projectType;

        private bool _sortOrderIsAscending;
        private int _pageSize;
        private int _page;
        private bool _isNewHighlighted;
        private bool _isLoading;
    }
}
