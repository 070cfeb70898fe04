using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using QuataTix.ViewModels;
using Syncfusion.XForms.ComboBox;
using QuataTix.CustomViews;
using System.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Net;
using QuataTix.Helper;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Xml.Linq;
using QuataTix.Services;
using Rg.Plugins.Popup.Extensions;

namespace QuataTix.Views.Phone
{
    public partial class PhoneTimeSheetSummaryFormPage : ContentPage
    {
        async void xIcon_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            await Navigation.PopModalAsync(true);
        }

        async void dateEntry_DateSelected(object sender, DateChangedEventArgs e)
        {
            dateEntryLayout.Hint = dateEntry.Date.ToString("MMMM dd, yyyy");
        }

        #region Location Txts
        async void LocationOfficeClicked(object sender, EventArgs e)
        {
            if (locationList.Contains("Office"))
            {
                locationList.Remove("Office");
                locationOfficeBtn.BackgroundColor = Color.White;
            }
            else
            {
                locationList.Add("Office");
                locationOfficeBtn.BackgroundColor = Color.Green;
            }

            string finalLocation = "Office";

            if (locationList.Count == 0) finalLocation = "";
            else if (locationList.Count > 1) finalLocation = "";
            else finalLocation = locationList[0];



            if (!string.IsNullOrEmpty(finalLocation))
            {
                try
                {
                    HttpClientHandler handler = new HttpClientHandler();
                    HttpClient client = new HttpClient(handler);
                    client.BaseAddress = new Uri(GlobalUrl.BaseAddress);


                    var body = JsonConvert.SerializeObject(new
                    {
                        editType = "SetGeneralTimeShitLocation",
                        targetPerson = this.SelectedEmployee.Username,
                        targetEmail = this.SelectedEmployee.Email,
                        type = this.TimeSheet.Type,
                        date = this.TimeSheet.Date,
                        advisorID = this.SelectedEmployee.AdvisorID,
                        location = finalLocation,
                        guid = this.TimeSheet.GUID
                    });
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GlobalSetting.Instance.TokenResult.Token);

                    // POST api/timesheet
                    var response = await client.PostAsync("api/timesheet/UpdateTimeSheet",
                                                                                                  new StringContent(body, Encoding.UTF8,
                                                                                                                                                                                            "application/json"));
                    GeneralTimeSheet Parsed = JsonConvert.DeserializeObject<GeneralTimeSheet>(await response.Content.ReadAsStringAsync());
                    this.TimeSheet = Parsed;

                    if (SignalRHelper.IsConnected)
                    {

                        SignalRHelper.LoadTimeSheetData();
                    }
                }
                catch (Exception)
                {
                    var Page = new CustomDialog
                    {
                        Title = "Unexpected Error Occured",
                        Message = "Unexpected Error Occured whilst saving the location",
                        Positive = "Okay"
                    };

                    await Navigation.PushPopupAsync(Page);
                }

            }

        }

        async void LocationHomeClicked(object sender, EventArgs e)
        {
            if (locationList.Contains("Home"))
            {
                locationList.Remove("Home");
                locationHomeBtn.BackgroundColor = Color.White;
            }
            else
            {
                locationList.Add("Home");
                locationHomeBtn.BackgroundColor = Color.Green;
            }

            string finalLocation = "Home";

            if (locationList.Count == 0) finalLocation = "";
            else if (locationList.Count > 1) finalLocation = "";
            else finalLocation = locationList[0];



            if (!string.IsNullOrEmpty(finalLocation))
            {
                try
                {
                    HttpClientHandler handler = new HttpClientHandler();
                    HttpClient client = new HttpClient(handler);
                    client.BaseAddress = new Uri(GlobalUrl.BaseAddress);


                    var body = JsonConvert.SerializeObject(new
                    {
                        editType = "SetGeneralTimeShitLocation",
                        targetPerson = this.SelectedEmployee.Username,
                        targetEmail = this.SelectedEmployee.Email,
                        type = this.TimeSheet.Type,
                        date = this.TimeSheet.Date,
                        advisorID = this.SelectedEmployee.AdvisorID,
                        location = finalLocation,
                        guid = this.TimeSheet.GUID
                    });
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GlobalSetting.Instance.TokenResult.Token);

                    // POST api/timesheet
                    var response = await client.PostAsync("api/timesheet/UpdateTimeSheet",
                                                                                                  new StringContent(body, Encoding.UTF8,
                                                                                                                                                                                            "application/json"));
                    GeneralTimeSheet Parsed = JsonConvert.DeserializeObject<GeneralTimeSheet>(await response.Content.ReadAsStringAsync());
                    this.TimeSheet = Parsed;

                    if (SignalRHelper.IsConnected)
                    {

                        SignalRHelper.LoadTimeSheetData();
                    }
                }
                catch (Exception)
                {
                    var Page = new CustomDialog
                    {
                        Title = "Unexpected Error Occured",
                        Message = "Unexpected Error Occured whilst saving the location",
                        Positive = "Okay"
                    };

                    await Navigation.PushPopupAsync(Page);
                }

            }
        }


        async void LocationClientClicked(object sender, EventArgs e)
        {
            if (locationList.Contains("ClientSite"))
            {
                locationList.Remove("ClientSite");
                locationClientBtn.BackgroundColor = Color.White;
            }
            else
            {
                locationList.Add("ClientSite");
                locationClientBtn.BackgroundColor = Color.Green;
            }

            string finalLocation = "ClientSite";

            if (locationList.Count == 0) finalLocation = "";
            else if (locationList.Count > 1) finalLocation = "";
            else finalLocation = locationList[0];



            if (!string.IsNullOrEmpty(finalLocation))
            {
                try
                {
                    HttpClientHandler handler = new HttpClientHandler();
                    HttpClient client = new HttpClient(handler);
                    client.BaseAddress = new Uri(GlobalUrl.BaseAddress);


                    var body = JsonConvert.SerializeObject(new
                    {
                        editType = "SetGeneralTimeShitLocation",
                        targetPerson = this.SelectedEmployee.Username,
                        targetEmail = this.SelectedEmployee.Email,
                        type = this.TimeSheet.Type,
                        date = this.TimeSheet.Date,
                        advisorID = this.SelectedEmployee.AdvisorID,
                        location = finalLocation,
                        guid = this.TimeSheet.GUID
                    });
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GlobalSetting.Instance.TokenResult.Token);

                    // POST api/timesheet
                    var response = await client.PostAsync("api/timesheet/UpdateTimeSheet",
                                                                                                  new StringContent(body, Encoding.UTF8,
                                                                                                                                                                                            "application/json"));
                    GeneralTimeSheet Parsed = JsonConvert.DeserializeObject<GeneralTimeSheet>(await response.Content.ReadAsStringAsync());
                    this.TimeSheet = Parsed;

                    if (SignalRHelper.IsConnected)
                    {

                        SignalRHelper.LoadTimeSheetData();
                    }
                }
                catch (Exception)
                {
                    var Page = new CustomDialog
                    {
                        Title = "Unexpected Error Occured",
                        Message = "Unexpected Error Occured whilst saving the location",
                        Positive = "Okay"
                    };

                    await Navigation.PushPopupAsync(Page);
                }

            }
        }
        #endregion

        #region Time Txts
        async void CheckInClicked(object sender, EventArgs args)
        {
            startTimeCheckMark.IsVisible = true;

            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                HttpClient client = new HttpClient(handler);
                client.BaseAddress = new Uri(GlobalUrl.BaseAddress);


                var body = JsonConvert.SerializeObject(new
                {
                    editType = "SetGeneralTimeShitTimeIn",
                    targetPerson = this.SelectedEmployee.Username,
                    targetEmail = this.SelectedEmployee.Email,
                    type = this.TimeSheet.Type,
                    date = this.TimeSheet.Date,
                    time_in = this.startTimeEntry.Time.Hours.ToString("00") + ":" + this.startTimeEntry.Time.Minutes.ToString("00"),
                    advisorID = this.SelectedEmployee.AdvisorID,
                    guid = this.TimeSheet.GUID
                });
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GlobalSetting.Instance.TokenResult.Token);

                // POST api/timesheet
                var response = await client.PostAsync("api/timesheet/UpdateTimeSheet",
                                                                                              new StringContent(body, Encoding.UTF8,
                                                                                                                                                                                        "application/json"));
                GeneralTimeSheet Parsed = JsonConvert.DeserializeObject<GeneralTimeSheet>(await response.Content.ReadAsStringAsync());
                this.TimeSheet = Parsed;

                if (SignalRHelper.IsConnected)
                {

                    SignalRHelper.LoadTimeSheetData();
                }
            }
            catch (Exception)
            {
                var Page = new CustomDialog
                {
                    Title = "Unexpected Error Occured",
                    Message = "Unexpected Error Occured whilst saving the time in",
                    Positive = "Okay"
                };

                await Navigation.PushPopupAsync(Page);
            }
        }

        async void CheckOutClicked(object sender, EventArgs args)
        {
            endTimeCheckMark.IsVisible = true;

            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                HttpClient client = new HttpClient(handler);
                client.BaseAddress = new Uri(GlobalUrl.BaseAddress);


                var body = JsonConvert.SerializeObject(new
                {
                    editType = "SetGeneralTimeShitTimeOut",
                    targetPerson = this.SelectedEmployee.Username,
                    targetEmail = this.SelectedEmployee.Email,
                    type = this.TimeSheet.Type,
                    date = this.TimeSheet.Date,
                    time_out = this.endTimeEntry.Time.Hours.ToString("00") + ":" + this.endTimeEntry.Time.Minutes.ToString("00"),
                    advisorID = this.SelectedEmployee.AdvisorID,
                    guid = this.TimeSheet.GUID
                });
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GlobalSetting.Instance.TokenResult.Token);

                // POST api/timesheet
                var response = await client.PostAsync("api/timesheet/UpdateTimeSheet",
                                                                                              new StringContent(body, Encoding.UTF8,
                                                                                                                                                                                        "application/json"));
                GeneralTimeSheet Parsed = JsonConvert.DeserializeObject<GeneralTimeSheet>(await response.Content.ReadAsStringAsync());
                this.TimeSheet = Parsed;

                if (SignalRHelper.IsConnected)
                {

                    SignalRHelper.LoadTimeSheetData();
                }
            }
            catch (Exception)
            {
                var Page = new CustomDialog
                {
                    Title = "Unexpected Error Occured",
                    Message = "Unexpected Error Occured whilst saving the time out",
                    Positive = "Okay"
                };

                await Navigation.PushPopupAsync(Page);
            }
        }
        #endregion

    }
}
