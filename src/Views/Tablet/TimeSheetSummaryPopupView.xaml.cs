/*
 * Drives a popup for entering, viewing or editing one day's time sheet, meaning start and end
 * times, time off in hours and minutes, and the date, and for checking in and out at a chosen
 * location. The parameterless constructor wires the save button to Create, while the
 * three-argument constructor calls InitUpdate, which fills the fields from an existing record and
 * rewires the same button to Update. A check-in or check-out first shows a confirmation popup
 * built in code. CheckIn or CheckOut then posts the check record, saves the sheet without closing
 * the page, and GetCheckInOut reloads the record and reruns InitUpdate. LocationId, set by the
 * location buttons, is sent with every check submission, and CheckInId decides whether changing
 * location also updates the existing check-in.
 */
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using QuataTix.Services;
using QuataTix.Models;
using QuataTix.Models.Helpers;
using QuataTix.Models.TimeSheets;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace QuataTix.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeSheetSummaryPopupView : PopupPage
    {
        /// <summary>
        /// These three colours are read from the application resources when the page instance is
        /// created, so the keys must already exist in Application.Current.Resources at that point.
        /// </summary>
        private Color successColor = (Color)Xamarin.Forms.Application.Current.Resources["successColor"];
        private Color disabledColor = (Color)Xamarin.Forms.Application.Current.Resources["disabledColor"];
        private Color fieldColor = (Color)Xamarin.Forms.Application.Current.Resources["formFieldGreen"];
        /// <summary>
        /// Confirmation popup for check-in or check-out; it is rebuilt by InitPopUps on every
        /// button press, and CLosePopUp sets it back to null.
        /// </summary>
        private SfPopupLayout checkInPopUp;
        /// <summary>
        /// True only after InitUpdate runs with isTypeOpen set; CheckIn and CheckOut then save
        /// through Update instead of Create.
        /// </summary>
        private bool IsUpdate = false;
        private TimeSheetListModel timeSheet;
        /// <summary>
        /// Zero means no location chosen, and CheckInClicked refuses to continue while it is zero;
        /// the location buttons set it to 1, 2 or 3.
        /// </summary>
        private int LocationId = 0;
        /// <summary>
        /// Id of the server's check-in record for the shown day; when it is nonzero, tapping a
        /// location button also calls UpdateCheckIn.
        /// </summary>
        private int CheckInId = 0;
        /// <summary>
        /// The click handlers are kept in fields so InitUpdate can detach them later; a lambda
        /// attached inline could not be removed.
        /// </summary>
        private EventHandler<EventArgs> createClicked;
        private EventHandler<EventArgs> updateClicked;
        public TimeSheetSummaryPopupView()
        {
            InitializeComponent();
            // A new sheet is saved with Create's defaults, so the page closes and broadcasts its
            // messages on success.
            createClicked = async (s, e) =>
            {
                await Create();
            };
            createBtn.Clicked += createClicked;
        }

        /// <summary>
        /// Opens the page for an existing sheet; createClicked is never attached here, so only the
        /// Update handler from InitUpdate ends up on the button.
        /// </summary>
        public TimeSheetSummaryPopupView(TimeSheetListModel timesheet, bool isTypeOpen, TImeSheetCheckInOutReadModel checkInOut)
        {
            InitializeComponent();
            InitUpdate(timesheet, isTypeOpen, checkInOut);
        }
        /// <summary>
        /// Runs from the constructor and again from GetCheckInOut after each check-in or check-out.
        /// When isTypeOpen is false, all time and date inputs plus the check buttons are disabled
        /// or hidden, and the save button is hidden further down.
        /// </summary>
        public void InitUpdate(TimeSheetListModel timesheet, bool isTypeOpen, TImeSheetCheckInOutReadModel checkInOut)
        {
            timeSheet = timesheet;
            if (isTypeOpen)
            {
                title.Text = "EDIT DAILY TIMES SHEET";
                IsUpdate = true;
            }
            else
            {
                title.Text = "DAILY TIMES SHEET";
                startTimeEntry.IsEnabled = false;
                checkInBtn.IsVisible = false;
                endTimeEntry.IsEnabled = false;
                checkOutBtn.IsVisible = false;
                hoursEntry.IsReadOnly = true;
                minutesEntry.IsReadOnly = true;
                dateEntry.IsEnabled = false;
            }
            // An empty time string leaves the picker at its current value; a non-empty string is
            // parsed with the current culture and only its time of day is kept.
            if(timesheet.TimeStarted != "")
            {
                startTimeEntry.Time = DateTime.Parse(timesheet.TimeStarted).TimeOfDay;
            }
            if (timesheet.TimeFinished != "")
            {
                endTimeEntry.Time = DateTime.Parse(timesheet.TimeFinished).TimeOfDay;
            }
            hoursEntry.Text = timesheet.TimeOffInHours.ToString();
            minutesEntry.Text = timesheet.TimeOffInMinutes.ToString();
            dateEntry.Date = timesheet.Date;
            // Reset before reading checkInOut, so a reload that returns no check-in stops location
            // taps from updating an old record.
            CheckInId = 0;
            if (checkInOut != null)
            {
                if (checkInOut.CheckIn != null)
                {
                    CheckInId = checkInOut.CheckIn.Id;
                    startTimeCheckMark.IsVisible = true;
                    checkInBtn.Text = "CHECKED IN";
                    checkInBtn.IsEnabled = false;
                    // Selecting the stored location also sets LocationId, so a later check-out
                    // sends the same location as the check-in.
                    if (checkInOut.CheckIn.LocationId != null)
                    {
                        InitLocation((int)checkInOut.CheckIn.LocationId);
                    }
                }
                if (checkInOut.CheckOut != null)
                {
                    endTimeCheckMark.IsVisible = true;
                    checkOutBtn.Text = "CHECKED OUT";
                    checkOutBtn.IsEnabled = false;
                }
            }

            // Both handlers are removed before one is added, so repeated InitUpdate calls leave
            // exactly one Update handler on the button. This also replaces createClicked when a
            // page opened for a new sheet is refreshed after a check-in.
            createBtn.Clicked -= createClicked;
            createBtn.Clicked -= updateClicked;
            updateClicked = async (s, e) =>
            {
                await Update();
            };
            createBtn.Clicked += updateClicked;
            // The save button shows only in edit mode and acts as an update from now on.
            createBtn.IsVisible = isTypeOpen;
            createBtn.Text = "\ue802 UPDATE";
        }

        [Obsolete]
        private async void xIcon_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            xIcon.TextColor = Color.FromHex("EC0000");
            MessagingCenter.Send(this, "close action button menu");
            MessagingCenter.Send(this, "get check in-out");
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// With isClose false, which CheckIn and CheckOut use, the sheet is saved but the page
        /// stays open for the refresh. isCheckIn sends only the start time and isCheckOut sends
        /// only the finish time, each with the other left empty.
        /// </summary>
        private async Task Create(bool isClose = true, bool isCheckIn = false, bool isCheckOut = false)
        {
            errorMessage.IsVisible = false;
            // The picker's TimeSpan becomes a DateTime on day one of year one, and only the clock
            // part is used. For example, 13:05 formats as "1:05 PM" under the invariant culture.
            DateTime startTime = new DateTime(startTimeEntry.Time.Ticks);
            DateTime endTime = new DateTime(endTimeEntry.Time.Ticks);
            // Blank time-off fields are written back as "0" in the UI, so the user sees the value
            // that gets sent.
            if (string.IsNullOrEmpty(hoursEntry.Text))
            {
                hoursEntry.Text = "0";
            }
            if (string.IsNullOrEmpty(minutesEntry.Text))
            {
                minutesEntry.Text = "0";
            }
            // TryParse rejects anything that is not a whole number, such as "1.5" or "abc", and
            // the fields are parsed again below once they are known to be valid.
            if (!Int32.TryParse(hoursEntry.Text, out _) || !Int32.TryParse(minutesEntry.Text, out _))
            {
                ShowError("Make sure all fields are filled out.");
                return;
            }
            var timesheetSubmit = new TimeSheetListSubmitModel
            {
                Date = dateEntry.Date,
                TimeOffInHours = Int32.Parse(hoursEntry.Text),
                TimeOffInMinutes = Int32.Parse(minutesEntry.Text)
            };
            if (isCheckIn)
            {
                timesheetSubmit.Started = startTime.ToString("h:mm tt", CultureInfo.InvariantCulture);
                timesheetSubmit.Finished = "";
            }
            else if (isCheckOut)
            {
                timesheetSubmit.Started = "";
                timesheetSubmit.Finished = endTime.ToString("h:mm tt", CultureInfo.InvariantCulture);
            }
            else
            {
                timesheetSubmit.Started = startTime.ToString("h:mm tt", CultureInfo.InvariantCulture);
                timesheetSubmit.Finished = endTime.ToString("h:mm tt", CultureInfo.InvariantCulture);
            }
            var result = await TimeSheetsService.CreateDailyTimeSheet(timesheetSubmit);
            // The service reports success with the literal string "success"; any other string is
            // shown to the user as the error text.
            if (result == "success")
            {
                if (isClose)
                {
                    // The page is popped first and then the three messages are sent, so
                    // subscribers reload lists and check-in state after the popup is gone.
                    await PopupNavigation.Instance.PopAsync(true);
                    MessagingCenter.Send(this, "new daily time sheet added");
                    MessagingCenter.Send(this, "close action button menu");
                    MessagingCenter.Send(this, "get check in-out");
                }
            }
            else
            {
                ShowError(result);
            }
        }

        /// <summary>
        /// Does nothing unless InitUpdate has stored a sheet, because the request needs
        /// timeSheet.Id.
        /// </summary>
        private async Task Update(bool isClose = true, bool isCheckIn = false)
        {
            if (timeSheet == null) return;
            errorMessage.IsVisible = false;
            DateTime startTime = new DateTime(startTimeEntry.Time.Ticks);
            DateTime endTime = new DateTime(endTimeEntry.Time.Ticks);
            if (string.IsNullOrEmpty(hoursEntry.Text))
            {
                hoursEntry.Text = "0";
            }
            if (string.IsNullOrEmpty(minutesEntry.Text))
            {
                minutesEntry.Text = "0";
            }
            if (!Int32.TryParse(hoursEntry.Text, out _) || !Int32.TryParse(minutesEntry.Text, out _))
            {
                ShowError("Make sure all fields are filled out.");
                return;
            }
            // On a check-in save, Finished keeps the stored TimeFinished string instead of the
            // picker value, so the end time is not replaced by whatever the picker holds; every
            // other call sends both picker times.
            var result = await TimeSheetsService.UpdateDailyTimeSheet(new TimeSheetListSubmitModel
            {
                Id = timeSheet.Id,
                Date = dateEntry.Date,
                Started = startTime.ToString("h:mm tt", CultureInfo.InvariantCulture),
                Finished = isCheckIn ? timeSheet.TimeFinished : endTime.ToString("h:mm tt", CultureInfo.InvariantCulture),
                TimeOffInHours = Int32.Parse(hoursEntry.Text),
                TimeOffInMinutes = Int32.Parse(minutesEntry.Text)
            });
            if (result == "success")
            {
                if (isClose)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                    MessagingCenter.Send(this, "daily time sheet updated");
                    MessagingCenter.Send(this, "close action button menu");
                    MessagingCenter.Send(this, "get check in-out");
                }
            }
            else
            {
                ShowError(result);
            }
        }

        /// <summary>
        /// The start picker is set to now, and the button is marked as checked in before the
        /// request is sent.
        /// </summary>
        private async void CheckIn(object sender, EventArgs e)
        {
            try
            {
                startTimeEntry.Time = DateTime.Now.TimeOfDay;
                startTimeCheckMark.IsVisible = true;
                checkInBtn.IsEnabled = false;
                checkInBtn.Text = "CHECKED IN";
                string localIP = "";
                try
                {
                    // Only IPv4 unicast addresses on Wi-Fi or Ethernet interfaces are considered,
                    // and each match overwrites the previous one, so the last one in enumeration
                    // order is sent.
                    foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if ((netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
                        {
                            foreach (var addrInfo in netInterface.GetIPProperties().UnicastAddresses)
                            {
                                if (addrInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    localIP = addrInfo.Address.ToString();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Sent as the source IP when the interfaces cannot be read, and also (below)
                    // when no matching address was found.
                    localIP = "blocked";
                }
                if (localIP == "")
                {
                    localIP = "blocked";
                }
                var result = await TimeSheetsService.CheckInOut(new TimeSheetCheckSubmitModel
                {
                    Type = "in",
                    SourceApp = "mobile",
                    SourceIp = localIP != null ? localIP.ToString() : "",
                    LocationId = LocationId
                });
                if (result != "success")
                {
                    ShowError(result);
                    // The confirmation popup is closed on a server error so the message under the
                    // form is visible.
                    checkInPopUp.IsOpen = false;
                    return;
                }
                // The sheet is saved without closing, and the record is then reloaded to refresh
                // the check state.
                if (IsUpdate == false)
                {
                    await Create(false, true, false);
                }
                else
                {
                    await Update(false, true);
                }
                // GetCheckInOut is async void and is not awaited, so the popup closes while the
                // reload is still running.
                GetCheckInOut();
                checkInPopUp.IsOpen = false;
            }
            catch (Exception)
            {
                ShowError("Something went wrong...");
            }
        }
        private async void CheckOut(object sender, EventArgs e)
        {
            try
            {
                endTimeEntry.Time = DateTime.Now.TimeOfDay;
                endTimeCheckMark.IsVisible = true;
                checkOutBtn.IsEnabled = false;
                checkOutBtn.Text = "CHECKED OUT";
                string localIP = "";
                try
                {
                    foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if ((netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
                        {
                            foreach (var addrInfo in netInterface.GetIPProperties().UnicastAddresses)
                            {
                                if (addrInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    localIP = addrInfo.Address.ToString();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    localIP = "blocked";
                }
                if (localIP == "")
                {
                    localIP = "blocked";
                }
                var result = await TimeSheetsService.CheckInOut(new TimeSheetCheckSubmitModel
                {
                    Type = "out",
                    SourceApp = "mobile",
                    SourceIp = localIP != null ? localIP.ToString() : "",
                    LocationId = LocationId
                });
                if (result != "success")
                {
                    ShowError(result);
                    checkInPopUp.IsOpen = false;
                    return;
                }
                if (IsUpdate == false)
                {
                    await Create(false, false, true);
                }
                else
                {
                    await Update(false);
                }
                GetCheckInOut();
                checkInPopUp.IsOpen = false;
            }
            catch (Exception)
            {
                ShowError("Something went wrong...");
            }
        }

        /// <summary>
        /// Reloads the sheet for the selected date and the day's check records, then reruns
        /// InitUpdate in edit mode, which also sets IsUpdate. Any failure is swallowed and the form
        /// is left as it is.
        /// </summary>
        private async void GetCheckInOut()
        {
            try
            {
                var filters = new List<FilterModel>();
                // The date filter uses DateTime.ToString() with the current culture's default
                // format, time part included.
                var date = dateEntry.Date.ToString();
                filters.Add(new FilterModel
                {
                    Name = "date",
                    Values = new string[]
                        {
                                    date
                        }
                });
                var timeSheetRecords = await TimeSheetsService.Read(new ReadModel { Filters = filters });
                // Only the first matching record is used; if none is returned, nothing on the page
                // changes.
                if (timeSheetRecords != null && timeSheetRecords.Count() > 0)
                {
                    var checkInOutRecords = await TimeSheetsService.GetCheckInOut((dateEntry.Date));
                    InitUpdate(timeSheetRecords[0], true, checkInOutRecords);
                }
            }
            catch (Exception)
            {

            }
        }
        private void ShowError(string msg)
        {
            errorMessage.IsVisible = true;
            errorMessage.Text = msg;
        }
        private async void UpdateCheckIn()
        {
            string localIP = "";
            try
            {
                foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if ((netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
                    {
                        foreach (var addrInfo in netInterface.GetIPProperties().UnicastAddresses)
                        {
                            if (addrInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                localIP = addrInfo.Address.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                localIP = "blocked";
            }
            if (localIP == "")
            {
                localIP = "blocked";
            }
            var result = await TimeSheetsService.UpdateCheckInOut(new TimeSheetCheckSubmitModel
            {
                Id = CheckInId,
                Type = "in",
                SourceApp = "mobile",
                SourceIp = localIP,
                LocationId = LocationId
            });
            if (result != "success")
            {
                ShowError(result);
            }
        }
        #region Location Buttons
        private void CheckInClicked(object sender, EventArgs e)
        {
            if(LocationId == 0)
            {
                ShowError("Please select your current location");
                return;
            }
            InitPopUps(true);
            checkInPopUp.Show(false);
        }
        private void CheckOutClicked(object sender, EventArgs e)
        {
            InitPopUps(false);
            checkInPopUp.Show(false);
        }
        private void InitPopUps(bool isCheckIn)
        {
            checkInPopUp = new SfPopupLayout();
            checkInPopUp.PopupView.WidthRequest = 330;
            checkInPopUp.PopupView.AutoSizeMode = AutoSizeMode.Height;
            checkInPopUp.PopupView.ShowFooter = false;
            checkInPopUp.PopupView.ShowHeader = false;
            checkInPopUp.PopupView.PopupStyle.CornerRadius = 10;

            // The template builds three rows: a bold title, the question, and the buttons, with
            // cancel in column zero and confirm in column one. If building throws, an empty grid
            // is shown instead.
            checkInPopUp.PopupView.ContentTemplate = new DataTemplate(() =>
            {
                try
                {
                    Grid grid = new Grid();

                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    grid.ColumnDefinitions.Add(new ColumnDefinition());

                    Label label = new Label
                    {
                        Text = "Confirmation"
                    };
                    label.Margin = new Thickness(15, 20, 0, 0);
                    label.FontAttributes = FontAttributes.Bold;
                    label.FontSize = 20;
                    label.TextColor = Color.Black;

                    grid.Children.Add(label);

                    Grid.SetColumnSpan(label, 2);

                    Label label2 = new Label
                    {
                        Text = "Are you sure that you want to " + (isCheckIn ? "CHECK IN": "CHECK OUT") + "?"
                    };
                    label2.Margin = new Thickness(15, 5, 0, 15);
                    label2.TextColor = Color.Black;

                    grid.Children.Add(label2);

                    Grid.SetRow(label2, 1);
                    Grid.SetColumnSpan(label2, 2);

                    SfButton yesButton = new SfButton
                    {
                        Text = isCheckIn ? "CHECK IN": "CHECK OUT"
                    };
                    yesButton.FontSize = 20;
                    yesButton.CornerRadius = 7;
                    yesButton.FontAttributes = FontAttributes.Bold;
                    yesButton.Margin = new Thickness(5, 0, 15, 10);
                    yesButton.Padding = new Thickness(11);
                    yesButton.BackgroundColor = successColor;
                    // The confirm button calls CheckIn or CheckOut directly, and both close this
                    // popup when they finish without an exception.
                    if (isCheckIn)
                    {
                        yesButton.Clicked += CheckIn; 
                    }
                    else
                    {
                        yesButton.Clicked += CheckOut; 
                    }

                    grid.Children.Add(yesButton);

                    Grid.SetRow(yesButton, 2);
                    Grid.SetColumn(yesButton, 1);

                    SfButton cancelButton = new SfButton()
                    {
                        Text = "CANCEL"
                    };
                    cancelButton.FontSize = 20;
                    cancelButton.CornerRadius = 7;
                    cancelButton.FontAttributes = FontAttributes.Bold;
                    cancelButton.Margin = new Thickness(15, 0, 5, 10);
                    cancelButton.Padding = new Thickness(11);
                    cancelButton.BackgroundColor = disabledColor;
                    cancelButton.Clicked += CLosePopUp;

                    grid.Children.Add(cancelButton);

                    Grid.SetRow(cancelButton, 2);
                    Grid.SetColumn(cancelButton, 0);

                    return grid;
                }
                catch (Exception)
                {
                    return new Grid();
                }
            });
        }
        private void CLosePopUp(object sender, EventArgs e)
        {
            checkInPopUp.IsOpen = false;
            checkInPopUp = null;
        }
        private void LocationOfficeClicked(object sender, EventArgs e)
        {
            int locationId = 1;
            InitLocation(locationId);
            if(CheckInId != 0) UpdateCheckIn();
        }
        private void LocationHomeClicked(object sender, EventArgs e)
        {
            int locationId = 2;
            InitLocation(locationId);
            if (CheckInId != 0) UpdateCheckIn();
        }
        private void LocationClientClicked(object sender, EventArgs e)
        {
            int locationId = 3;
            InitLocation(locationId);
            if (CheckInId != 0) UpdateCheckIn();
        }
        public void InitLocation(int locationId = 0)
        {
            locationClientBtn.BackgroundColor = Color.White;
            locationHomeBtn.BackgroundColor = Color.White;
            locationOfficeBtn.BackgroundColor = Color.White;
            locationClientBtn.BorderColor = (Color)Application.Current.Resources["disabledColor"];
            locationHomeBtn.BorderColor = (Color)Application.Current.Resources["disabledColor"];
            locationOfficeBtn.BorderColor = (Color)Application.Current.Resources["disabledColor"];
            locationClientBtn.IsEnabled = true;
            locationHomeBtn.IsEnabled = true;
            locationOfficeBtn.IsEnabled = true;
            LocationId = locationId;
            switch (locationId)
            {
                case 1:
                    locationOfficeBtn.BackgroundColor = fieldColor;
                    locationOfficeBtn.BorderColor = successColor;
                    break;
                case 2:
                    locationHomeBtn.BackgroundColor = fieldColor;
                    locationHomeBtn.BorderColor = successColor;
                    break;
                case 3:
                    locationClientBtn.BackgroundColor = fieldColor;
                    locationClientBtn.BorderColor = successColor;
                    break;
            }
        }
        #endregion
    }
}
