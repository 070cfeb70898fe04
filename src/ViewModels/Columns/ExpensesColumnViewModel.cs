/*
 * Fetches one page of expense reports of a chosen status from the API and feeds the results into a
 * bound list. ExpensesType selects the "type" query value, while PageSize and Page (10 and 1 from
 * the constructor) select the slice. GetExpenses builds the URL on the active user's environment
 * base and sends a GET with that user's bearer token. It returns the deserialized list, or null on
 * a non-success status. AddRange then appends a returned list to an ObservableCollection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    public class ExpensesColumnViewModel: BindableObject, INotifyPropertyChanged
    {
        private string _expensesType;
        private int _pageSize;
        private int _page;
       
        public string ExpensesType
        {
            get => _expensesType;
            set => this.SetProperty(ref _expensesType, value);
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

        public ExpensesColumnViewModel()
        {
            this.PageSize = 10;
            this.Page = 1;
        }

        public async Task<List<ExpenseReportModel>> GetExpenses()
        {
            string url;
            // Only "open" and "submitted" match exactly; any other value, null included, requests
            // closed expenses.
            if(ExpensesType == "open")
            {
                // With the constructor defaults this asks for page 1 of 10 items, newest receipts
                // first, since sortReceiptsAscending is false.
                url = $"expenses/paged?type=open&pageSize={PageSize}&page={Page}&sortReceiptsAscending=false";
            }
            else if(ExpensesType == "submitted")
            {
                url = $"expenses/paged?type=submitted&pageSize={PageSize}&page={Page}&sortReceiptsAscending=false";
            }
            else
            {
                url = $"expenses/paged?type=closed&pageSize={PageSize}&page={Page}&sortReceiptsAscending=false";
            }

            Uri uri = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + url);

            using (var httpClient = new HttpClient())
            {
                // A new HttpClient is created and disposed for each call, with the active user's
                // token as the bearer credential.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SxAppConfig.ActiveUser.Token);
                var response = await httpClient.GetAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<List<ExpenseReportModel>>(await response.Content.ReadAsStringAsync());
                }

                // The method returns null rather than an empty list here; passing that null to
                // AddRange would throw when the foreach starts.
                return null;
            }
        }

        /// <summary>
        /// Items are added one at a time, so the collection raises one CollectionChanged event per
        /// item.
        /// </summary>
        public void AddRange(ObservableCollection<ExpenseReportModel> observableCollection, List<ExpenseReportModel> list)
        {
            foreach (ExpenseReportModel e in list)
            {
                observableCollection.Add(e);
            }
        }
        
        /// <summary>
        /// The method returns false and raises nothing when the value is equal by object.Equals;
        /// CallerMemberName fills in the calling property's name.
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

    }
}
