/*
 * Shows one day's check-in and check-out state, sends check-in, check-out and timesheet changes to
 * TimeSheetsService, and pages through past days. The view model's AddDaysCount holds the shared
 * day offset: 0 is today and negative values are earlier days. GetCheckInOut is the central
 * refresh. Every message handler, the date arrows, the 30-minute timer and most service calls end
 * by calling it, and it redraws all controls from server data. Location permission is asked for
 * through a popup shortly after the view is built, and the same popup field is reused for the
 * change-location confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using QuataTix.Services;
using QuataTix.Models;
using QuataTix.Models.Helpers;
using QuataTix.Views.Phone;
using QuataTix.Views.Tablet;
using QuataTix.ViewModels.Columns;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Columns
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckInOutView : ContentView
    {
        private CheckInOutViewModel _viewModel = null;
        /// <summary>
        /// These colour fields are read from the application resources as the fields are
        /// initialised, before the constructor's try block runs, so the keys must exist when the
        /// view is created.
        /// </summary>
        private Color fieldColor = (Color)Application.Current.Resources["formFieldGreen"];
        private Color obrolorSecondaryColor = (Color)Application.Current.Resources["obrolorSecondaryColor"];
        private Color successColor = (Color)Application.Current.Resources["successColor"];
        private Color disabledColor = (Color)Application.Current.Resources["disabledColor"];
        /// <summary>
        /// Supplied by App.Container in the constructor. Its getters are compared with null and
        /// true, so a null result counts as neither granted nor refused.
        /// </summary>
        private Services.ILocationPermission _locationPermission = null;
        /// <summary>
        /// This one popup field is shared by the permission request and the change-location
        /// confirmation. Each InitPopUps call sets it up again before it is shown.
        /// </summary>
        private SfPopupLayout checkInPopUp;

        public CheckInOutView()
        {
            try
            {
                InitializeComponent();

                _viewModel = new CheckInOutViewModel();

                BindingContext = this._viewModel;

                // The payload list is read by position: index 0 is the start time and index 1 is
                // the end time. The record is created for the day currently shown, not always
                // today.
                MessagingCenter.Subscribe<CheckInOutViewModel, List<string>>(this, "create time sheet", (sender, times) =>
                {
                    var date = DateTime.Now.Date.AddDays(_viewModel.AddDaysCount);
                    this.CreateTimeSheetRecord(date, times[0], times[1]);
                });

                MessagingCenter.Subscribe<CheckInOutViewModel, List<string>>(this, "update time sheet", (sender, times) =>
                {
                    this.UpdateTimeSheetRecord(times[0], times[1]);
                });

                // Several pages and popups send the same "get check in-out" message. Each sender
                // type needs its own subscription, because MessagingCenter matches on the sender's
                // type.
                MessagingCenter.Subscribe<CheckInOutViewModel>(this, "get check in-out", (sender) =>
                {
                    this.GetCheckInOut();
                });

                MessagingCenter.Subscribe<PhoneTimeSheetSummaryFormPage>(this, "get check in-out", (sender) =>
                {
                    this.GetCheckInOut();
                });

                MessagingCenter.Subscribe<TimeSheetSummaryPopupView>(this, "get check in-out", (sender) =>
                {
                    this.GetCheckInOut();
                });

                MessagingCenter.Subscribe<PhoneMainPage>(this, "get check in-out", (sender) =>
                {
                    this.GetCheckInOut();
                });

                MessagingCenter.Subscribe<TabletMainPage>(this, "get check in-out", (sender) =>
                {
                    this.GetCheckInOut();
                });

                MessagingCenter.Subscribe<CheckInOutViewModel>(this, "update check in", (sender) =>
                {
                    this.InitPopUps(UpdateCheckIn, CLosePopUp, "Are you sure that you want to change location?", "CONFIRM", "CANCEL");
                    checkInPopUp.Show(false);
                });

                MessagingCenter.Subscribe<PhoneLayoutPage>(this, "toggle location permission", (sender) =>
                {
                    this.InitPermissionsPopUp();
                });

                _viewModel.StartTimer();

                // Returning true makes the timer repeat every 30 minutes. Any nonzero offset makes
                // currentDate differ from today, so a user left on an earlier day is sent back to
                // today. For example, AddDaysCount = -3 becomes 0 and then today is reloaded.
                Device.StartTimer(TimeSpan.FromMinutes(30), () =>
                {
                    var currentDate = DateTime.Now.Date.AddDays(_viewModel.AddDaysCount);

                    if (currentDate != DateTime.Now.Date)
                    {
                        _viewModel.AddDaysCount = 0;
                    }

                    GetCheckInOut();

                    return true;
                });

                _locationPermission = App.Container.GetInstance<Services.ILocationPermission>();

                InitPermissionsPopUp();
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// The two-second delay lets the page finish appearing before the popup is shown. The
        /// prompt is offered only when GetPermissionLocation returns null, so a stored answer in
        /// either direction suppresses it.
        /// </summary>
        private async void InitPermissionsPopUp()
        {
            try
            {
                await Task.Delay(2000);

                if (_locationPermission.GetPermissionLocation() == null)
                {
                    this.InitPopUps(InitPermissions, CLosePopUpPermission, "OBROLOR collects location data to enable Auto Check-In/Out functionality even when the app is closed or not in use.",
                        "AGREE", "DISAGREE");
                    checkInPopUp.Show(false);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The popup is closed first so the system permission dialogs are not hidden behind it. The
        /// foreground permission is requested before the always permission, with a five-second wait
        /// between them. Each is requested only if its getter still returns null.
        /// </summary>
        private async void InitPermissions(object sender, EventArgs e)
        {
            try
            {
                if (checkInPopUp != null)
                {
                    checkInPopUp.IsOpen = false;
                }

                if (_locationPermission.GetPermissionLocation() == null)
                {
                    _locationPermission.SetPermissionLocation();
                }

                if (_locationPermission.GetPermissionLocationAlways() == null)
                {
                    await Task.Delay(5000);
                    _locationPermission.SetPermissionLocationAlways();
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Works in two phases. It first puts every button, label, picker and view-model field back
        /// to its default state, then applies the check-in/out record and the timesheet record for
        /// the shown day. "loading" is sent with true at the start and false at the end, and the
        /// catch also sends false so the indicator is not left on.
        /// </summary>
        private async void GetCheckInOut()
        {
            try
            {
                MessagingCenter.Send(this, "loading", true);
                var filterList = new List<FilterModel>();

                var currentDate = DateTime.Now.Date.AddDays(_viewModel.AddDaysCount);
                // Both service queries use the same date. Read takes it as a string filter, while
                // GetCheckInOut takes the DateTime itself.
                var currentDateStr = currentDate.Date.ToString();
                filterList.Add(new FilterModel { Name = "date", Values = new string[] { currentDateStr } });

                weekDayLabel.Text = currentDate.DayOfWeek.ToString();
                dateLabel.Text = currentDate.ToString("MMMM d, yyyy");
                var timeSheetRecords = await TimeSheetsService.Read(new ReadModel { Filters = filterList });
                var checkInOutRecord = await TimeSheetsService.GetCheckInOut(currentDate);
                // IsUpdate stays false while the controls are being reset and filled in, and is
                // set back to true at the end. The catch block also restores it so it is never
                // left false after an error.
                _viewModel.IsUpdate = false;

                _viewModel.CheckInId = 0;

                checkInBtn.IsEnabled = true;
                checkInBtn.BackgroundColor = successColor;
                checkInBtn.TextColor = Color.White;
                checkInBtn.BorderWidth = 0;
                checkOutBtn.TextColor = Color.White;
                checkOutBtn.BorderWidth = 0;
                checkInCheckMark.IsVisible = false;
                checkOutBtn.IsEnabled = true;
                checkOutBtn.BackgroundColor = successColor;
                checkOutCheckMark.IsVisible = false;
                _viewModel.TodayTimeSheetRecord = null;
                checkInBtn.Text = "CHECK IN";
                checkOutBtn.Text = "CHECK OUT";
                accountedTimeLabel.IsVisible = false;
                accountedTime.Text = "";
                checkInTime.IsEnabled = true;
                checkOutTime.IsEnabled = true;

                // Location 0 is the default. It is replaced below only when a check-in exists and
                // has a LocationId.
                this.InitLocation(0);

                if (checkInOutRecord != null)
                {
                    if (checkInOutRecord.CheckIn != null)
                    {
                        _viewModel.CheckInId = checkInOutRecord.CheckIn.Id;
                        checkInBtn.Text = "CHECKED IN";
                        checkInBtn.BackgroundColor = disabledColor;
                        checkInBtn.IsEnabled = false;

                        if (checkInOutRecord.CheckIn.LocationId != null)
                        {
                            this.InitLocation((int) checkInOutRecord.CheckIn.LocationId);
                        }
                    }
                    else if (_viewModel.AddDaysCount != 0)
                    {
                        checkInBtn.BackgroundColor = Color.White;
                        checkInBtn.TextColor = disabledColor;
                        checkInBtn.BorderColor = disabledColor;
                        checkInBtn.BorderWidth = 1;
                        locationClientBtn.IsEnabled = false;
                        locationHomeBtn.IsEnabled = false;
                        locationOfficeBtn.IsEnabled = false;
                    }

                    if (checkInOutRecord.CheckIn == null)
                    {
                        // Default picker times are 9:00 and 17:00 whenever there is no check-in or
                        // check-out. The timesheet values further down overwrite them when they
                        // exist.
                        checkInTime.Time = new TimeSpan(9, 0, 0);
                    }

                    if (checkInOutRecord.CheckOut != null)
                    {
                        checkOutBtn.Text = "CHECKED OUT";
                        checkOutBtn.BackgroundColor = disabledColor;
                        checkOutBtn.IsEnabled = false;
                    }
                    else if (_viewModel.AddDaysCount != 0)
                    {
                        checkOutBtn.BackgroundColor = Color.White;
                        checkOutBtn.TextColor = disabledColor;
                        checkOutBtn.BorderColor = disabledColor;
                        checkOutBtn.BorderWidth = 1;
                    }

                    if (checkInOutRecord.CheckOut == null)
                    {
                        checkOutTime.Time = new TimeSpan(17, 0, 0);
                    }
                }
                else if (_viewModel.AddDaysCount != 0)
                {
                    checkInBtn.BackgroundColor = Color.White;
                    checkInBtn.TextColor = disabledColor;
                    checkInBtn.BorderColor = disabledColor;

                    checkOutBtn.BackgroundColor = Color.White;
                    checkOutBtn.TextColor = disabledColor;
                    checkOutBtn.BorderColor = disabledColor;

                    checkInBtn.BorderWidth = 1;
                    checkOutBtn.BorderWidth = 1;

                }
                else
                {
                    checkInTime.Time = new TimeSpan(9, 0, 0);
                    checkOutTime.Time = new TimeSpan(17, 00, 00);
                }

                // Any day other than today disables both buttons, whatever record state was set
                // above. Only the pickers, and the timesheet record, remain editable there.
                if (_viewModel.AddDaysCount != 0)
                {
                    checkInBtn.IsEnabled = false;
                    checkOutBtn.IsEnabled = false;
                    timeLabel.IsVisible = false;
                }
                else
                {
                    timeLabel.IsVisible = true;
                }

                if (timeSheetRecords != null && timeSheetRecords.Count() > 0)
                {
                    // Only the first returned record is used as the day's timesheet.
                    _viewModel.TodayTimeSheetRecord = timeSheetRecords[0];

                    if (!String.IsNullOrEmpty(_viewModel.TodayTimeSheetRecord.TimeStarted))
                    {
                        checkInTime.Time = DateTime.Parse(_viewModel.TodayTimeSheetRecord.TimeStarted).TimeOfDay;
                        checkInCheckMark.IsVisible = true;
                    }

                    if (!String.IsNullOrEmpty(_viewModel.TodayTimeSheetRecord.TimeFinished))
                    {
                        checkOutTime.Time = DateTime.Parse(_viewModel.TodayTimeSheetRecord.TimeFinished).TimeOfDay;
                        checkOutCheckMark.IsVisible = true;
                    }

                    if (!String.IsNullOrEmpty(_viewModel.TodayTimeSheetRecord.TimeFinished) && !String.IsNullOrEmpty(_viewModel.TodayTimeSheetRecord.TimeStarted))
                    {
                        accountedTimeLabel.IsVisible = true;
                        // The difference between two parsed times is shown with TimeSpan
                        // formatting. For example, "09:00" and "17:30" give 08:30:00.
                        var accountedTimeSpan = DateTime.Parse(_viewModel.TodayTimeSheetRecord.TimeFinished) - DateTime.Parse(_viewModel.TodayTimeSheetRecord.TimeStarted);
                        accountedTime.Text = accountedTimeSpan.ToString();
                    }

                    // Closed or Submitted timesheets lock both time pickers, so those records
                    // cannot be edited from here.
                    if (_viewModel.TodayTimeSheetRecord.StatusId == (int)TimeSheetStatus.Closed || _viewModel.TodayTimeSheetRecord.StatusId == (int)TimeSheetStatus.Submitted)
                    {
                        checkInTime.IsEnabled = false;
                        checkOutTime.IsEnabled = false;
                    }
                }

                _viewModel.IsUpdate = true;

                // The forward arrow is disabled on today, which matches the guard in
                // OnRightArrowDateClicked.
                if (_viewModel.AddDaysCount == 0)
                {
                    rightArrrowDate.TextColor = disabledColor;
                    rightArrrowDate.IsEnabled = false;
                }
                else
                {
                    rightArrrowDate.TextColor = obrolorSecondaryColor;
                    rightArrrowDate.IsEnabled = true;
                }


                MessagingCenter.Send(this, "loading", false);
            }
            catch (Exception)
            {
                _viewModel.IsUpdate = true;
                MessagingCenter.Send(this, "loading", false);
            }

        }

        /// <summary>
        /// Changes the UI first: the button is disabled and the check mark shown before the server
        /// replies. If the result is anything other than "success", the error is shown and
        /// GetCheckInOut reloads the real state from the server.
        /// </summary>
        private async void CheckIn(object sender, EventArgs e)
        {
            try
            {
                checkInBtn.IsEnabled = false;
                checkInBtn.BackgroundColor = disabledColor;
                checkInCheckMark.IsVisible = true;
                checkInTime.IsEnabled = true;
                checkInLayout.ContainerBackgroundColor = fieldColor;
                var IpAddress = "";

                // The last IPv4 address found on a Wi-Fi or Ethernet interface wins. If
                // enumeration throws or finds nothing, "blocked" is sent instead.
                try
                {
                    foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            foreach (var ip in item.GetIPProperties().UnicastAddresses)
                            {
                                if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    IpAddress = ip.Address.ToString();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IpAddress = "blocked";
                }

                if (IpAddress == "")
                {
                    IpAddress = "blocked";
                }

                // A default Location is sent when permission is not true, when location lookup
                // fails, or when it returns null. Its latitude and longitude are then both 0.
                var location = new Location();
                try
                {
                    var hasLocationPermission = _locationPermission.GetPermissionLocation();
                    if (hasLocationPermission == true)
                    {
                        location = await Geolocation.GetLocationAsync() ?? location;
                    }
                }
                catch (Exception ex)
                {

                }
                // Check-in sends the view model's LocationId and the coordinates. Check-out sends
                // only the type, source and IP.
                var res = await TimeSheetsService.CheckInOut(new TimeSheetCheckSubmitModel { Type = "in", SourceApp = "mobile", SourceIp = IpAddress,
                    LocationId = _viewModel.LocationId, Latitude = location.Latitude, Longitude = location.Longitude });

                if (res != "success")
                {
                    this.ShowError(res);
                    GetCheckInOut();
                    return;
                }

                // CheckInTime is set only after the server returns "success".
                _viewModel.CheckInTime = DateTime.Now.TimeOfDay;

                checkInPopUp.IsOpen = false;
            }
            catch (Exception ex)
            {
                this.ShowError("Something went wrong...");
            }
        }

        /// <summary>
        /// Follows the same pattern as CheckIn, without location data: the UI changes first, the IP
        /// address is picked the same way, and a non-success result is followed by a full reload.
        /// </summary>
        private async void CheckOut(object sender, EventArgs e)
        {
            try
            {
                checkOutBtn.IsEnabled = false;
                checkOutBtn.BackgroundColor = disabledColor;
                checkOutCheckMark.IsVisible = true;
                checkOutTime.IsEnabled = true;
                checkOutLayout.ContainerBackgroundColor = fieldColor;
                var IpAddress = "";
                try
                {
                    foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            foreach (var ip in item.GetIPProperties().UnicastAddresses)
                            {
                                if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    IpAddress = ip.Address.ToString();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    IpAddress = "blocked";
                }

                if (IpAddress == "")
                {
                    IpAddress = "blocked";
                }

                var res = await TimeSheetsService.CheckInOut(new TimeSheetCheckSubmitModel { Type = "out", SourceApp = "mobile", SourceIp = IpAddress });

                if (res != "success")
                {
                    this.ShowError(res);
                    GetCheckInOut();
                    return;
                }

                _viewModel.CheckOutTime = DateTime.Now.TimeOfDay;

                checkInPopUp.IsOpen = false;
            }
            catch (Exception ex)
            {
                this.ShowError("Something went wrong...");
            }
           
        }

        /// <summary>
        /// Changes the location of an existing check-in. It is reached through the confirmation
        /// popup opened by the "update check in" message. It sends CheckInId, which GetCheckInOut
        /// sets from the server and resets to 0 when the day has no check-in.
        /// </summary>
        private async void UpdateCheckIn(object sender, EventArgs e)
        {
            var IpAddress = "";

            try
            {
                foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        foreach (var ip in item.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                IpAddress = ip.Address.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IpAddress = "blocked";
            }

            if (IpAddress == "")
            {
                IpAddress = "blocked";
            }

            var res = await TimeSheetsService.UpdateCheckInOut(new TimeSheetCheckSubmitModel
            {
                Id = _viewModel.CheckInId, Type = "in", SourceApp = "mobile",
                SourceIp = IpAddress, LocationId = _viewModel.LocationId
            });

            // A failed update keeps the popup open and does not reload, so the user can try again
            // or cancel.
            if (res != "success")
            {
                this.ShowError(res);
                return;
            }

            checkInPopUp.IsOpen = false;
            // On success the location buttons are redrawn with the new LocationId, without a full
            // reload.
            InitLocation(_viewModel.LocationId);
        }

        /// <summary>
        /// Creates the day's timesheet with no time off. The time strings are passed through
        /// unchanged. After any result, even a failed one, the view reloads and sends "load more
        /// time sheets" so other lists can refresh.
        /// </summary>
        private async void CreateTimeSheetRecord(DateTime date, string startTime = "", string endTime = "")
        {
            try
            {
                var res = await TimeSheetsService.CreateDailyTimeSheet(new TimeSheetListSubmitModel { Date = date, Started = startTime, Finished = endTime, TimeOffInHours = 0, TimeOffInMinutes = 0 });

                if (res != "success")
                {
                    this.ShowError(res);
                }

                GetCheckInOut();
                MessagingCenter.Send<CheckInOutView>(this, "load more time sheets");
            }
            catch (Exception ex)
            {
                this.ShowError("Something went wrong...");
                GetCheckInOut();
            }
        }

        /// <summary>
        /// A null argument keeps the stored value, but an empty string is not null and replaces it.
        /// Date and time off are always copied from TodayTimeSheetRecord. If that record is null,
        /// the access throws and the catch shows the generic error message.
        /// </summary>
        private async void UpdateTimeSheetRecord(string startTime = null, string endTime = null)
        {
            try
            {
                var res = await TimeSheetsService.UpdateDailyTimeSheet(new TimeSheetListSubmitModel {
                    Id = _viewModel.TodayTimeSheetRecord.Id,
                    Date = _viewModel.TodayTimeSheetRecord.Date,
                    Started = startTime != null ? startTime : _viewModel.TodayTimeSheetRecord.TimeStarted,
                    Finished = endTime != null ? endTime : _viewModel.TodayTimeSheetRecord.TimeFinished,
                    TimeOffInHours = _viewModel.TodayTimeSheetRecord.TimeOffInHours,
                    TimeOffInMinutes = _viewModel.TodayTimeSheetRecord.TimeOffInMinutes });

                if (res != "success")
                {
                    this.ShowError(res);
                }

                GetCheckInOut();
                MessagingCenter.Send<CheckInOutView>(this, "load more time sheets");
            }
            catch (Exception ex)
            {
                this.ShowError("Something went wrong...");
                GetCheckInOut();
            }
        }

        /// <summary>
        /// There is no lower limit, so each click moves one more day into the past.
        /// </summary>
        void OnLeftArrowDateClicked(object sender, EventArgs e)
        {
            _viewModel.AddDaysCount--;
            GetCheckInOut();
        }

        /// <summary>
        /// The offset never goes above 0, so no future day can be shown. For example, -1 becomes 0,
        /// and a click at 0 does nothing.
        /// </summary>
        void OnRightArrowDateClicked(object sender, EventArgs e)
        {
            if (_viewModel.AddDaysCount >= 0)
            {
                return;
            }
            else
            {
                _viewModel.AddDaysCount++;
                GetCheckInOut();
            }
        }
    }
}
