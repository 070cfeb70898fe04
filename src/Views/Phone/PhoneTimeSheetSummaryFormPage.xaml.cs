/*
 * Runs a phone form for creating or editing one daily time sheet, with check-in, check-out and a
 * work location choice. The parameterless constructor wires the main button to Create. The other
 * constructor goes through InitUpdate, which fills the form from an existing sheet and rewires the
 * button to Update. Check-in and check-out open a confirmation popup built by InitPopUps. Its
 * confirm button runs CheckIn or CheckOut, which post to TimeSheetsService.CheckInOut, then save
 * the sheet without leaving the page. GetCheckInOut then reloads the sheet and calls InitUpdate
 * again. The handlers share IsUpdate, timeSheet, LocationId, CheckInId and checkInPopUp.
 */
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using QuataTix.Models;
using QuataTix.Models.Helpers;
using QuataTix.Models.TimeSheets;
using QuataTix.Services;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.SfCalendar.XForms;

namespace QuataTix.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneTimeSheetSummaryFormPage : ContentPage
    {
        /// <summary>
        /// These colours are read from the application resource dictionary when the page is
        /// constructed, so the keys must be present there. fieldColor and successColor mark the
        /// selected location button; disabledColor is used for unselected borders and the cancel
        /// button.
        /// </summary>
        Color successColor = (Color)Application.Current.Resources["successColor"];
        Color disabledColor = (Color)Application.Current.Resources["disabledColor"];
        Color fieldColor = (Color)Application.Current.Resources["formFieldGreen"];

        /// <summary>
        /// A new popup is built on every check-in or check-out click. CheckIn and CheckOut close it
        /// after their server calls, and CLosePopUp closes it and sets the field to null.
        /// </summary>
        SfPopupLayout checkInPopUp;

        /// <summary>
        /// Becomes true only when InitUpdate runs with isTypeOpen. CheckIn and CheckOut read it to
        /// choose between Create (new sheet) and Update (existing sheet).
        /// </summary>
        bool IsUpdate = false;

        /// <summary>
        /// The sheet being edited. Update returns at once while this is null; otherwise it supplies
        /// the Id and, on check-in, the finish time to send back.
        /// </summary>
        TimeSheetListModel timeSheet;

        /// <summary>
        /// Holds 0 while no location is chosen, and CheckInClicked refuses to proceed in that case.
        /// InitLocation sets it to 1, 2 or 3.
        /// </summary>
        int LocationId = 0;
        /// <summary>
        /// Id of the server's check-in record for the day. A nonzero value makes each location
        /// change call UpdateCheckIn.
        /// </summary>
        int CheckInId = 0;

        /// <summary>
        /// Used for a new sheet: the button saves through Create, and IsUpdate stays false.
        /// </summary>
        public PhoneTimeSheetSummaryFormPage()
        {
            InitializeComponent();

            createBtn.Clicked += CreateClicked;
        }

        /// <summary>
        /// Used for an existing sheet; all setup happens in InitUpdate.
        /// </summary>
        public PhoneTimeSheetSummaryFormPage(TimeSheetListModel timesheet, bool isTypeOpen, TImeSheetCheckInOutReadModel checkInOut)
        {
            InitializeComponent();
            InitUpdate(timesheet, isTypeOpen, checkInOut);
        }

        /// <summary>
        /// Loads the form from a sheet and its check-in/out state. GetCheckInOut calls it again
        /// after every check-in or check-out, so each step must be safe to repeat. That is why
        /// CheckInId is reset and the button handlers are detached before one is attached.
        /// </summary>
        public void InitUpdate(TimeSheetListModel timesheet, bool isTypeOpen, TImeSheetCheckInOutReadModel checkInOut)
        {
            timeSheet = timesheet;

            // With isTypeOpen false the page is a read-only view: pickers and entries are locked,
            // the check buttons are hidden, and the save button is hidden further down.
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

            // An empty string leaves the picker at its current value. Otherwise the text is parsed
            // in the current culture and only the time of day is kept, e.g. "9:30 AM" becomes
            // 09:30:00.
            if (timesheet.TimeStarted != "")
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

            // Cleared so that a check-in from an earlier load does not carry over. It is set again
            // only when the server reports a check-in.
            CheckInId = 0;


            if (checkInOut != null)
            {
                // An existing check-in locks the check-in button so the user cannot check in
                // twice. The location stored with it is restored.
                if (checkInOut.CheckIn != null)
                {
                    CheckInId = checkInOut.CheckIn.Id;
                    startTimeCheckMark.IsVisible = true;
                    checkInBtn.Text = "CHECKED IN";
                    checkInBtn.IsEnabled = false;

                    // InitLocation also assigns LocationId, so a later check-out or location
                    // update sends this same location.
                    if (checkInOut.CheckIn.LocationId.HasValue)
                    {
                        InitLocation(checkInOut.CheckIn.LocationId.Value);
                    }
                }

                if (checkInOut.CheckOut != null)
                {
                    endTimeCheckMark.IsVisible = true;
                    checkOutBtn.Text = "CHECKED OUT";
                    checkOutBtn.IsEnabled = false;
                }
            }

            // Removing both handlers before adding UpdateClicked leaves exactly one subscription,
            // however many times InitUpdate runs. Removing a handler that is not attached does
            // nothing. Without this, one tap after several refreshes would send several updates.
            createBtn.Clicked -= CreateClicked;
            createBtn.Clicked -= UpdateClicked;
            createBtn.Clicked += UpdateClicked;

            // The button is shown only in edit mode, but its label is set to update in both modes.
            createBtn.IsVisible = isTypeOpen;

            createBtn.Text = "\uE802 UPDATE";

        }

        /// <summary>
        /// Bridges the button event to the awaitable Create. Being async void, any exception Create
        /// throws is raised on the UI context rather than returned.
        /// </summary>
        private async void CreateClicked(object sender, EventArgs e)
        {
            await Create();
        }

        private async void UpdateClicked(object sender, EventArgs e)
        {
            await Update();
        }

        /// <summary>
        /// Recolours the close icon and notifies listeners to close the action menu and refresh
        /// check-in state, then leaves the page. Here the messages go out before the pop; in Create
        /// and Update they go out after it.
        /// </summary>
        [Obsolete]
        async void xIcon_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            xIcon.TextColor = Color.FromHex("EC0000");
            MessagingCenter.Send(this, "close action button menu");
            MessagingCenter.Send(this, "get check in-out");

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Builds a new sheet from the form and posts it. CheckIn and CheckOut pass isClose false
        /// so the page stays open. isCheckIn sends only the start time and isCheckOut only the
        /// finish time; with neither flag both are sent.
        /// </summary>
        private async Task Create(bool isClose = true, bool isCheckIn = false, bool isCheckOut = false)
        {
            errorMessage.IsVisible = false;
            // The picker TimeSpan is turned into a DateTime on 1 January of year 1 only so it can
            // be formatted. For example, 14:05 becomes "2:05 PM" in the invariant culture.
            DateTime timeStart = new DateTime(startTimeEntry.Time.Ticks);
            DateTime timeEnd = new DateTime(endTimeEntry.Time.Ticks);

            // Blank time-off fields count as zero and are written back into the entries, so the
            // form shows the values actually sent.
            if (string.IsNullOrEmpty(hoursEntry.Text))
            {
                hoursEntry.Text = "0";
            }

            if (string.IsNullOrEmpty(minutesEntry.Text))
            {
                minutesEntry.Text = "0";
            }

            // Rejects text such as "1.5" or "abc" before the model is built, so the int.Parse
            // calls below cannot fail. A leading minus sign still parses.
            if (!int.TryParse(hoursEntry.Text, out _) || !int.TryParse(minutesEntry.Text, out _))
            {
                ShowError("Time off hours and minutes must be whole numbers");
                return;
            }

            TimeSheetListSubmitModel ts = new TimeSheetListSubmitModel()
            {
                Date = dateEntry.Date,
                TimeOffInHours = int.Parse(hoursEntry.Text),
                TimeOffInMinutes = int.Parse(minutesEntry.Text),
            };

            if (isCheckIn)
            {
                ts.Started = timeStart.ToString("h:mm tt", CultureInfo.InvariantCulture);
                ts.Finished = "";
            }
            else if (isCheckOut)
            {
                ts.Started = "";
                ts.Finished = timeEnd.ToString("h:mm tt", CultureInfo.InvariantCulture);
            }
            else
            {
                ts.Started = timeStart.ToString("h:mm tt", CultureInfo.InvariantCulture);
                ts.Finished = timeEnd.ToString("h:mm tt", CultureInfo.InvariantCulture);
            }


            // The service returns the literal "success" or a message that is shown to the user
            // unchanged.
            string response = await TimeSheetsService.CreateDailyTimeSheet(ts);

            if (response == "success")
            {
                if (isClose)
                {
                    // The page is popped first, then listeners are told to refresh the sheet list,
                    // close the action menu and reload check-in state.
                    await Navigation.PopAsync();
                    MessagingCenter.Send(this, "new daily time sheet added");
                    MessagingCenter.Send(this, "close action button menu");
                    MessagingCenter.Send(this, "get check in-out");
                }
            }
            else
            {
                ShowError(response);
            }

        }

        /// <summary>
        /// Same validation and flow as Create, but the model carries the loaded sheet's Id. The
        /// start time always comes from the picker. On check-in the finish time is the one stored
        /// on the sheet loaded by InitUpdate, so that value goes back unchanged. Otherwise the end
        /// picker value is sent.
        /// </summary>
        private async Task Update(bool isClose = true, bool isCheckIn = false)
        {
            if (timeSheet == null)
            {
                return;
            }
            errorMessage.IsVisible = false;
            DateTime timeStart = new DateTime(startTimeEntry.Time.Ticks);
            DateTime timeEnd = new DateTime(endTimeEntry.Time.Ticks);

            if (string.IsNullOrEmpty(hoursEntry.Text))
            {
                hoursEntry.Text = "0";
            }

            if (string.IsNullOrEmpty(minutesEntry.Text))
            {
                minutesEntry.Text = "0";
            }

            if (!int.TryParse(hoursEntry.Text, out _) || !int.TryParse(minutesEntry.Text, out _))
            {
                ShowError("Time off hours and minutes must be whole numbers");
                return;
            }

            TimeSheetListSubmitModel editTimeSheet = new TimeSheetListSubmitModel()
            {
                Id = timeSheet.Id,
                Date = dateEntry.Date,
                Started = timeStart.ToString("h:mm tt", CultureInfo.InvariantCulture),
                Finished = isCheckIn ? timeSheet.TimeFinished : timeEnd.ToString("h:mm tt", CultureInfo.InvariantCulture),
                TimeOffInHours = int.Parse(hoursEntry.Text),
                TimeOffInMinutes = int.Parse(minutesEntry.Text),
            };


            string response = await TimeSheetsService.UpdateDailyTimeSheet(editTimeSheet);

            if (response == "success")
            {
                if (isClose)
                {
                    await Navigation.PopAsync();
                    MessagingCenter.Send(this, "daily time sheet updated");
                    MessagingCenter.Send(this, "close action button menu");
                    MessagingCenter.Send(this, "get check in-out");
                }
            }
            else
            {
                ShowError(response);
            }

        }

        /// <summary>
        /// Confirm handler for check-in. The start picker and button are updated before any network
        /// call. The device IPv4 address is then found and the check-in posted. On success the
        /// sheet is created or updated without closing the page. Finally the page reloads and the
        /// popup closes. Any exception shows a generic message.
        /// </summary>
        private async void CheckIn(object sender, EventArgs e)
        {
            try
            {
                // Set before Create or Update reads startTimeEntry.Time, so the saved start
                // matches the check-in moment.
                startTimeEntry.Time = DateTime.Now.TimeOfDay;
                startTimeCheckMark.IsVisible = true;
                checkInBtn.IsEnabled = false;
                checkInBtn.Text = "CHECKED IN";

                string iPAddress = "";
                try
                {
                    // Only Wi-Fi and Ethernet interfaces are scanned. Every IPv4 unicast address
                    // overwrites the previous one, so the last one enumerated is kept. If none is
                    // found or enumeration throws, "blocked" is sent instead.
                    foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                        netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            foreach (System.Net.NetworkInformation.UnicastIPAddressInformation addrInfo in netInterface.GetIPProperties().UnicastAddresses)
                            {
                                if (addrInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    iPAddress = addrInfo.Address.ToString();
                                }
                            }
                        }
                    }
                } catch (Exception ex)
                {
                    iPAddress = "blocked";
                }
                if (iPAddress == "" || iPAddress == null)
                {
                    iPAddress = "blocked";
                }

                
                // LocationId is nonzero here because CheckInClicked stops the popup from opening
                // without a location.
                var response = await TimeSheetsService.CheckInOut(new TimeSheetCheckSubmitModel()
                {
                    Type = "in",
                    SourceApp = "mobile",
                    SourceIp = iPAddress != null ? iPAddress.ToString() : "",
                    LocationId = LocationId
                });
                // A rejected check-in leaves the sheet unsaved. Otherwise the sheet is created for
                // a new page or updated for an existing one.
                if (response != "success")
                {
                    ShowError(response);
                }
                else if (!IsUpdate)
                {
                    await Create(false, true, false);
                }
                else
                {
                    await Update(false, true);
                }

                
                // GetCheckInOut is async void and is not awaited, so the popup closes while the
                // reload runs. The reload calls InitUpdate in edit mode, which sets IsUpdate. A
                // later check-out on a page opened for a new sheet therefore updates that sheet
                // rather than creating a second one.
                GetCheckInOut();
                checkInPopUp.IsOpen = false;
            }
            catch (Exception err)
            {
                ShowError("Something went wrong...");
            }

        }

        /// <summary>
        /// Mirrors CheckIn for check-out, stamping the end picker instead. No location is required,
        /// so LocationId may still be 0 when sent.
        /// </summary>
        private async void CheckOut(object sender, EventArgs e)
        {
            try
            {
                endTimeEntry.Time = DateTime.Now.TimeOfDay;
                endTimeCheckMark.IsVisible = true;
                checkOutBtn.IsEnabled = false;
                checkOutBtn.Text = "CHECKED OUT";

                string iPAddress = "";
                try
                {
                    foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                        netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            foreach (System.Net.NetworkInformation.UnicastIPAddressInformation addrInfo in netInterface.GetIPProperties().UnicastAddresses)
                            {
                                if (addrInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    iPAddress = addrInfo.Address.ToString();
                                }
                            }
                        }
                    }
                } catch (Exception ex)
                {
                    iPAddress = "blocked";
                }
                if (iPAddress == "" || iPAddress == null)
                {
                    iPAddress = "blocked";
                }

                var response = await TimeSheetsService.CheckInOut(new TimeSheetCheckSubmitModel()
                {
                    Type = "out",
                    SourceApp = "mobile",
                    SourceIp = iPAddress != null ? iPAddress.ToString() : "",
                    LocationId = LocationId
                });
                if (response != "success")
                {
                    ShowError(response);
                }
                else if (!IsUpdate)
                {
                    // Creates a sheet carrying only the finish time.
                    await Create(false, false, true);
                }
                else
                {
                    // Sends both pickers, including the end time just set to now.
                    await Update(false);
                }

                GetCheckInOut();
                checkInPopUp.IsOpen = false;

            }
            catch (Exception err)
            {
                ShowError("Something went wrong...");
            }

        }

        /// <summary>
        /// Moves an existing check-in to a newly chosen location by updating the record CheckInId
        /// points to. The IP lookup is the same as in CheckIn. Failures reported by the service are
        /// shown; exceptions are not caught here.
        /// </summary>
        private async void UpdateCheckIn()
        {


            string iPAddress = "";
            try
            {
                foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                    netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation addrInfo in netInterface.GetIPProperties().UnicastAddresses)
                        {
                            if (addrInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                iPAddress = addrInfo.Address.ToString();
                            }
                        }
                    }
                }
            } catch (Exception ex)
            {
                iPAddress = "blocked";
            }
            if (iPAddress == "" || iPAddress == null)
            {
                iPAddress = "blocked";
            }

            var response = await TimeSheetsService.UpdateCheckInOut(new TimeSheetCheckSubmitModel()
            {
                Id = CheckInId,
                Type = "in",
                SourceApp = "mobile",
                SourceIp = iPAddress,
                LocationId = LocationId
            });
            if (response != "success")
            {
                ShowError(response);
            }
        }

        /// <summary>
        /// Reads the sheets for the picked date. If at least one comes back, the first is used: its
        /// check-in/out state is fetched and the page is reinitialised in edit mode. With no
        /// records the page is left as it is.
        /// </summary>
        private async void GetCheckInOut()
        {
            try
            {
                List<FilterModel> filters = new List<FilterModel>();

                //dates
                string dateFilterPeriod = dateEntry.Date.ToString();

                filters.Add(new FilterModel() { Name = "date", Values = new string[] { dateFilterPeriod } });

                List<TimeSheetListModel> timeSheetRecords = await TimeSheetsService.Read(new ReadModel() { Filters = filters });

                if (timeSheetRecords != null && timeSheetRecords.Count() > 0)
                {
                    TImeSheetCheckInOutReadModel checkInOut = await TimeSheetsService.GetCheckInOut(dateEntry.Date);
                    InitUpdate(timeSheetRecords[0], true, checkInOut);
                }
            } catch (Exception e)
            {
                ShowError("Something went wrong...");
            }
            
            
        }

        /// <summary>
        /// Check-in needs a chosen location; check-out does not.
        /// </summary>
        private void CheckInClicked(object sender, EventArgs e)
        {
            if (LocationId == 0)
            {
                ShowError("Please select your current location");
                return;
            }

            InitPopUps(true);

            checkInPopUp.Show();
        }

        private void CheckOutClicked(object sender, EventArgs e)
        {
            InitPopUps(false);

            checkInPopUp.Show();
        }

        /// <summary>
        /// Replaces any previous popup. The content is built through a DataTemplate that captures
        /// isCheckIn. The layout has three auto-height rows and two columns: title and message span
        /// both columns, cancel sits left and confirm right. If building fails, an empty grid is
        /// shown.
        /// </summary>
        private void InitPopUps(bool isCheckIn)
        {
            checkInPopUp = new SfPopupLayout();
            checkInPopUp.PopupView.WidthRequest = 330;
            checkInPopUp.PopupView.AutoSizeMode = AutoSizeMode.Height;

            checkInPopUp.PopupView.ShowFooter = false;
            checkInPopUp.PopupView.ShowHeader = false;

            checkInPopUp.PopupView.PopupStyle.CornerRadius = 10;

            checkInPopUp.PopupView.ContentTemplate = new DataTemplate(() =>
            {
                try
                {
                    Grid grid = new Grid();
                    
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { });

                    Label lblTitle = new Label() { Text = "Confirmation", Margin = new Thickness(15, 20, 0, 0), FontAttributes = FontAttributes.Bold, FontSize = 20, TextColor = Color.Black };
                    grid.Children.Add(lblTitle);
                    Grid.SetColumnSpan(lblTitle, 2);

                    Label lblMsg = new Label() { Text = "Are you sure that you want to " + (isCheckIn ? "CHECK IN" : "CHECK OUT") + "?", Margin = new Thickness(15, 5, 0, 15), TextColor = Color.Black };
                    grid.Children.Add(lblMsg);
                    Grid.SetRow(lblMsg, 1);
                    Grid.SetColumnSpan(lblMsg, 2);

                    SfButton btnConfirm = new SfButton()
                    {
                        Text = (isCheckIn ? "CHECK IN" : "CHECK OUT"),
                        FontSize = 20,
                        CornerRadius = 7,
                        FontAttributes = FontAttributes.Bold,
                        Margin = new Thickness(5, 0, 15, 10),
                        Padding = new Thickness(11),
                        BackgroundColor = this.successColor
                    };
                    // The confirm button runs the real check-in or check-out; only cancel closes
                    // the popup without any server call.
                    if (isCheckIn)
                    {
                        btnConfirm.Clicked += CheckIn;
                    }
                    else
                    {
                        btnConfirm.Clicked += CheckOut;
                    }
                    grid.Children.Add(btnConfirm);
                    Grid.SetRow(btnConfirm, 2);
                    Grid.SetColumn(btnConfirm, 1);

                    SfButton btnCancel = new SfButton()
                    {
                        Text = "CANCEL",
                        FontSize = 20,
                        CornerRadius = 7,
                        FontAttributes = FontAttributes.Bold,
                        Margin = new Thickness(15, 0, 5, 10),
                        Padding = new Thickness(11),
                        BackgroundColor = this.disabledColor
                    };
                    btnCancel.Clicked += CLosePopUp;
                    grid.Children.Add(btnCancel);
                    Grid.SetRow(btnCancel, 2);
                    Grid.SetColumn(btnCancel, 0);

                    return grid;
                }
                catch (Exception e)
                {
                    return new Grid();
                }
            });
        }

        /// <summary>
        /// Closes and drops the popup; the next check button click builds a new one.
        /// </summary>
        private void CLosePopUp(object sender, EventArgs e)
        {
            checkInPopUp.IsOpen = false;
            checkInPopUp = null;
        }

        /// <summary>
        /// The location handlers use 1 for office, 2 for home and 3 for client, matching the switch
        /// in InitLocation. The server is updated only after a check-in exists.
        /// </summary>
        private void LocationOfficeClicked(object sender, EventArgs e)
        {
            int locationId = 1;
            InitLocation(locationId);
            if (CheckInId != 0)
            {
                UpdateCheckIn();
            }
        }

        private void LocationHomeClicked(object sender, EventArgs e)
        {
            int locationId = 2;
            InitLocation(locationId);
            if (CheckInId != 0)
            {
                UpdateCheckIn();
            }
        }

        private void LocationClientClicked(object sender, EventArgs e)
        {
            int locationId = 3;
            InitLocation(locationId);
            if (CheckInId != 0)
            {
                UpdateCheckIn();
            }
        }

        /// <summary>
        /// Resets all three location buttons to a white fill, grey border and enabled, then stores
        /// the id and highlights the matching button. For example, 2 gives the home button the
        /// green fill and success border. Any other value, such as the default 0, highlights none.
        /// </summary>
        public void InitLocation(int locationId = 0)
        {
            locationClientBtn.BackgroundColor = Color.White;
            locationHomeBtn.BackgroundColor = Color.White;
            locationOfficeBtn.BackgroundColor = Color.White;
            locationClientBtn.BorderColor = disabledColor;
            locationHomeBtn.BorderColor = disabledColor;
            locationOfficeBtn.BorderColor = disabledColor;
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

        /// <summary>
        /// Create and Update hide this message at their start, so a fresh attempt clears the
        /// previous error.
        /// </summary>
        private void ShowError(string msg)
        {
            errorMessage.IsVisible = true;
            errorMessage.Text = msg;
        }
    }
}
