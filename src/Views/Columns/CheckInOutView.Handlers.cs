/*
 * Handles the check-in and check-out view's taps. Check-in and check-out taps rebuild a
 * confirmation popup wired to the given accept and cancel handlers and show it. Location taps
 * store the chosen location in the view model and restyle the three location buttons. Current GPS
 * coordinates can be read and submitted through WorkerService, and errors are broadcast through
 * MessagingCenter. The checkInPopUp field is shared state: InitPopUps replaces it before every
 * Show, and the close handlers hide it and then set it to null, so each popup is built, shown and
 * discarded in that order.
 */
using System;
using SimpleInjector;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using QuataTix.Models;
using QuataTix.Models.Workers;
using QuataTix.Services;
using QuataTix.ViewModels.Columns;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Columns {
    public partial class CheckInOutView : ContentView {

        /// <summary>
        /// Init pop ups
        /// </summary>
        /// <param name="acceptFunction">Accept function</param>
        /// <param name="cancelFunction">Cancel function</param>
        /// <param name="labelText">Label text</param>
        /// <param name="confirmBtnText">Confirm text</param>
        /// <param name="declineBtnText">Decline text</param>
        private void InitPopUps(EventHandler<EventArgs> acceptFunction, EventHandler<EventArgs> cancelFunction, string labelText, string confirmBtnText = "CONFIRM", string declineBtnText = "CANCEL") {

            // A fresh popup is created on every call and replaces whatever the field held, so the
            // label text and handlers always match the action that opened it.
            checkInPopUp = new SfPopupLayout();
            checkInPopUp.PopupView.WidthRequest = 330;
            // Width is fixed at 330 while height follows the content, and header and footer are
            // hidden because the template below draws its own title and buttons.
            checkInPopUp.PopupView.AutoSizeMode = AutoSizeMode.Height;
            checkInPopUp.PopupView.ShowFooter = false;
            checkInPopUp.PopupView.ShowHeader = false;
            checkInPopUp.PopupView.PopupStyle.CornerRadius = 10;
            // The parameters captured here (label text, button texts and both handlers) are read
            // each time the template builds its content.
            checkInPopUp.PopupView.ContentTemplate = new DataTemplate(() => { // create inside the Lambda to prevent error with Popup
                try {

                    // The three auto-height rows hold the title, the message and the buttons. The
                    // two columns use the default star width, so each button gets half the popup's
                    // width.
                    var grid = new Grid();
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { });


                    var header = new Label {
                        Text = "Confirmation",
                        Margin = new Thickness(15, 20, 0, 0),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 20,
                        TextColor = Color.Black
                    };
                    // With no row set, the title stays in row 0 and spans both columns.
                    grid.Children.Add(header);
                    Grid.SetColumnSpan(header, 2);

                    var subText = new Label {
                        Text = labelText,
                        Margin = new Thickness(15, 5, 0, 15),
                        TextColor = Color.Black
                    };
                    grid.Children.Add(subText);
                    Grid.SetRow(subText, 1);
                    Grid.SetColumnSpan(subText, 2);

                    var confirmBtn = new SfButton {
                        Text = confirmBtnText,
                        FontSize = 20,
                        CornerRadius = 7,
                        FontAttributes = FontAttributes.Bold,
                        Margin = new Thickness(5, 0, 15, 10),
                        Padding = new Thickness(11),
                        BackgroundColor = successColor
                    };
                    // Tapping confirm runs the accept handler passed in, such as CheckIn or
                    // CheckOut.
                    confirmBtn.Clicked += acceptFunction;
                    grid.Children.Add(confirmBtn);
                    Grid.SetRow(confirmBtn, 2);
                    Grid.SetColumn(confirmBtn, 1);

                    var cancelBtn = new SfButton {
                        Text = declineBtnText,
                        FontSize = 20,
                        CornerRadius = 7,
                        FontAttributes = FontAttributes.Bold,
                        Margin = new Thickness(15, 0, 5, 10),
                        Padding = new Thickness(11),
                        BackgroundColor = disabledColor
                    };
                    cancelBtn.Clicked += cancelFunction;
                    grid.Children.Add(cancelBtn);
                    Grid.SetRow(cancelBtn, 2);
                    // Cancel sits in column 0 and confirm in column 1, so cancel is on the left
                    // and confirm on the right.
                    Grid.SetColumn(cancelBtn, 0);

                    return grid;
                }catch(Exception) {

                    // If building the content throws, an empty grid is returned, so the popup
                    // opens blank instead of the exception escaping the template.
                    return new Grid();
                }
            });

        }

		/// <summary>
		/// On click event for check in button
		/// </summary>
		/// <param name="sender">Sender data</param>
		/// <param name="e">Event data</param>
		private void CheckInClicked(object sender, EventArgs e) {
            // A LocationId of 0 means no location button has been chosen, so check-in is refused
            // with an error and no popup is built.
            if (_viewModel.LocationId == 0) {
            	ShowError("Please select your current location");
            	return;
            }
            // The popup is rebuilt here so its message and confirm action are the check-in ones.
            InitPopUps(CheckIn, CLosePopUp, "Are you sure that you want to CHECK IN");
            checkInPopUp.Show();
        }

		/// <summary>
		/// On click event for check out button
		/// </summary>
		/// <param name="sender">Sender data</param>
		/// <param name="e">Event data</param>
		private void CheckOutClicked(object sender, EventArgs e) {

            // Unlike check-in, no location check is made before asking to check out.
            InitPopUps(CheckOut, CLosePopUp, "Are you sure that you want to CHECK OUT");
            checkInPopUp.Show();
        }

		/// <summary>
		/// On click event for close pop up button
		/// </summary>
		/// <param name="sender">Sender data</param>
		/// <param name="e">Event data</param>
		private void CLosePopUp(object sender, EventArgs e) {
            // After this the field is null, so the next popup must go through InitPopUps again
            // before Show.
            checkInPopUp.IsOpen = false;
            checkInPopUp = null;
        }

        /// <summary>
        /// On click event for close pop up permission button
        /// </summary>
        /// <param name="sender">Sender data</param>
        /// <param name="e">Event data</param>
        private void CLosePopUpPermission(object sender, EventArgs e) {
            checkInPopUp.IsOpen = false;
            checkInPopUp = null;
            // This closes the popup like CLosePopUp and also tells the permission helper that the
            // user refused.
            _locationPermission.DeclinePermissions();
        }

		/// <summary>
		/// On click event for location office button
		/// </summary>
		/// <param name="sender">Sender data</param>
		/// <param name="e">Event data</param>
		private void LocationOfficeClicked(object sender, EventArgs e) {
            // The location is stored even while checked in. When CheckInId is nonzero the method
            // returns early, so the button highlight is left as it was.
            int value = 1; // Office
            _viewModel.LocationId = value;
            if (_viewModel.CheckInId != 0)
                return;
            // For example, a tap here while not checked in calls InitLocation(1), which highlights
            // only the office button.
            InitLocation(value);
        }

        /// <summary>
        /// On click event for location home button
        /// </summary>
        /// <param name="sender">Sender data</param>
        /// <param name="e">Event data</param>
        private void LocationHomeClicked(object sender, EventArgs e) {
            int value = 2; // Home
            _viewModel.LocationId = value;
            if (_viewModel.CheckInId != 0)
                return;
            InitLocation(value);
        }

        /// <summary>
        /// On click event for location client button
        /// </summary>
        /// <param name="sender">Sender data</param>
        /// <param name="e">Event data</param>
        private void LocationClientClicked(object sender, EventArgs e) {
            int value = 3; // Client
            _viewModel.LocationId = value;
            if (_viewModel.CheckInId != 0)
                return;
            InitLocation(value);
        }

        /// <summary>
        /// Init locations
        /// </summary>
        /// <param name="locationId">Location Id</param>
        public void InitLocation(int locationId = 0) {

            // All three buttons are first reset to white, grey-bordered and enabled, so at most
            // one is highlighted after the switch below.
            locationClientBtn.BackgroundColor = Color.White;
            locationHomeBtn.BackgroundColor = Color.White;
            locationOfficeBtn.BackgroundColor = Color.White;

            locationClientBtn.BorderColor = disabledColor;
            locationHomeBtn.BorderColor = disabledColor;
            locationOfficeBtn.BorderColor = disabledColor;

            locationClientBtn.IsEnabled = true;
            locationHomeBtn.IsEnabled = true;
            locationOfficeBtn.IsEnabled = true;

            // Ids 1, 2 and 3 map to office, home and client. Any other value, including the
            // default 0, leaves all three unhighlighted.
            switch (locationId) {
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
        /// Create user gPS
        /// </summary>
        private async void CreateGps() {

            // Any exception, for example a denied permission or unavailable location service, is
            // caught and ignored. Because the method is async void, callers get no result or error
            // either way.
            try {
                // When no location is returned, nothing is submitted.
                var location = await Geolocation.GetLocationAsync();
                if(location == null) {
                    return;
                }

                // Only the coordinates come from the device, and both source fields are sent as
                // empty strings.
                var data = new WorkerGpsSubmitModel {
                    Latitude= location.Latitude,
                    Longitude = location.Longitude,
                    SourceApp = "",
                    SourceIp = ""

                };

                // The call's result is not used here, so the method gives no confirmation of the
                // submission.
                WorkerService.CreateGps(data);

            } catch (Exception) {

            }

		}

        /// <summary>
        /// Show error message
        /// </summary>
        /// <param name="msg">Message</param>
        private void ShowError(string msg) {
			// The message key "show error" is paired with this view type as sender. Only
			// subscribers registered for that exact key and sender type receive the text.
			MessagingCenter.Send<CheckInOutView, string>(this, "show error", msg);
        }


    }

}
