/*
 * Builds the time-sheet popup in code: a header with a close icon, a hidden red error label, a
 * date picker, three location buttons, start and end times with check-in and check-out buttons,
 * and hour and minute time-off entries, all inside a centered white frame 500 wide.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Tablet
{
    public partial class TimeSheetSummaryPopupView : PopupPage
    {
        private PopupPage popupPage;
        private Label title;
        private MR.Gestures.Label xIcon;
        private Label errorMessage;
        private DatePicker dateEntry;
        private SfTextInputLayout dateEntryLayout;
        private SfButton locationOfficeBtn;
        private SfButton locationHomeBtn;
        private SfButton locationClientBtn;
        private Label startTimeCheckMark;
        private TimePicker startTimeEntry;
        private SfButton checkInBtn;
        private Label endTimeCheckMark;
        private TimePicker endTimeEntry;
        private SfButton checkOutBtn;
        private Entry hoursEntry;
        private Entry minutesEntry;
        private SfButton createBtn;

        /// <summary>
        /// Entry height is 25 on iOS and 50 on Android; other platforms get -1, which leaves the
        /// height at its default.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = Application.Current.Resources;
            var iosTopMargin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 15, 0, 0) : new Thickness();
            var entryHeight = Device.RuntimePlatform == Device.iOS ? 25d : Device.RuntimePlatform == Device.Android ? 50d : -1d;

            popupPage = this;
            CloseWhenBackgroundIsClicked = false;
            Animation = new ScaleAnimation
            {
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = false,
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8
            };

            // Header with title and close icon
            title = new Label
            {
                Text = "NEW DAILY TIME SHEET",
                FontSize = 22,
                TextColor = Color.Black,
                Margin = iosTopMargin,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(title, 0);

            xIcon = new MR.Gestures.Label
            {
                Text = "\uE807",
                Style = (Style)resources["sideBarIconStyle"],
                TextColor = Color.FromHex("#262626"),
                FontSize = 35,
                Margin = iosTopMargin,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(xIcon, 1);
            xIcon.Tapped += xIcon_Tapped;

            var header = new StackLayout { Orientation = StackOrientation.Horizontal };
            header.Children.Add(title);
            header.Children.Add(xIcon);

            errorMessage = new Label
            {
                TextColor = Color.Red,
                FontSize = 18,
                IsVisible = false
            };

            // Main grid
            var mainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 80 });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 5 });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 105 });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 90 });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 90 });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 90 });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Date
            var dateGrid = new Grid();
            Grid.SetColumnSpan(dateGrid, 2);
            Grid.SetRow(dateGrid, 0);
            dateGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            dateGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });

            var dateLabel = new Label
            {
                Text = "Date",
                TextColor = Color.Black,
                FontSize = 16
            };
            Grid.SetRow(dateLabel, 0);
            dateGrid.Children.Add(dateLabel);

            dateEntry = new DatePicker { Format = "yyyy-MMM-dd" };
            dateEntryLayout = new SfTextInputLayout
            {
                Style = (Style)resources["inputLayout"],
                TrailingView = new Label
                {
                    Text = "\uE808",
                    Style = (Style)resources["loginIconStyle"]
                },
                InputView = dateEntry
            };
            Grid.SetRow(dateEntryLayout, 1);
            dateGrid.Children.Add(dateEntryLayout);
            mainGrid.Children.Add(dateGrid);

            // Location
            var locationGrid = new Grid();
            Grid.SetRow(locationGrid, 2);
            Grid.SetColumnSpan(locationGrid, 2);
            locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
            locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 110 });
            locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 110 });
            locationGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            locationGrid.RowDefinitions.Add(new RowDefinition { Height = 80 });

            var locationLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                TextColor = Color.Black,
                Text = "Your current location"
            };
            Grid.SetRow(locationLabel, 0);
            Grid.SetColumnSpan(locationLabel, 3);
            locationGrid.Children.Add(locationLabel);

            locationOfficeBtn = new SfButton
            {
                CornerRadius = new Thickness(7),
                Text = "Office",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                ImageSource = "office.png",
                ShowIcon = true,
                ImageWidth = 40,
                HeightRequest = 80,
                WidthRequest = 80,
                Padding = new Thickness(0),
                BorderWidth = 2,
                BorderColor = (Color)resources["disabledColor"],
                BackgroundColor = Color.White,
                ImageAlignment = Alignment.Right
            };
            Grid.SetRow(locationOfficeBtn, 1);
            Grid.SetColumn(locationOfficeBtn, 0);
            locationOfficeBtn.Clicked += LocationOfficeClicked;
            locationGrid.Children.Add(locationOfficeBtn);

            locationHomeBtn = new SfButton
            {
                CornerRadius = new Thickness(7),
                Text = "Home",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                ImageSource = "home.png",
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 80,
                WidthRequest = 80,
                ShowIcon = true,
                ImageWidth = 40,
                BorderWidth = 2,
                BorderColor = (Color)resources["disabledColor"],
                BackgroundColor = Color.White,
                ImageAlignment = Alignment.Right
            };
            Grid.SetColumn(locationHomeBtn, 1);
            Grid.SetRow(locationHomeBtn, 1);
            locationHomeBtn.Clicked += LocationHomeClicked;
            locationGrid.Children.Add(locationHomeBtn);

            locationClientBtn = new SfButton
            {
                CornerRadius = new Thickness(7),
                Text = "Client Site",
                HeightRequest = 80,
                WidthRequest = 80,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                ImageSource = "client_site.png",
                ShowIcon = true,
                ImageWidth = 40,
                BorderWidth = 2,
                BorderColor = (Color)resources["disabledColor"],
                BackgroundColor = Color.White,
                ImageAlignment = Alignment.Right
            };
            Grid.SetColumn(locationClientBtn, 2);
            Grid.SetRow(locationClientBtn, 1);
            locationClientBtn.Clicked += LocationClientClicked;
            locationGrid.Children.Add(locationClientBtn);
            mainGrid.Children.Add(locationGrid);

            // Start time
            var startTimeSection = new StackLayout();
            Grid.SetRow(startTimeSection, 4);
            Grid.SetColumnSpan(startTimeSection, 2);
            startTimeSection.Children.Add(new Label
            {
                Text = "Start Time",
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            });

            var startTimeRow = new StackLayout
            {
                Spacing = 5,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 62
            };
            startTimeCheckMark = new Label
            {
                Text = "\uE802",
                Style = (Style)resources["loginIconStyle"],
                TextColor = Color.Green,
                IsVisible = false
            };
            startTimeEntry = new TimePicker { Time = TimeSpan.FromHours(9) };
            startTimeRow.Children.Add(new SfTextInputLayout
            {
                Style = (Style)resources["inputLayout"],
                TrailingView = startTimeCheckMark,
                InputView = startTimeEntry
            });

            checkInBtn = new SfButton
            {
                Text = "CHECK IN",
                BorderWidth = 2,
                BorderColor = (Color)resources["obrolorSecondaryColor"],
                BackgroundColor = Color.White,
                TextColor = (Color)resources["obrolorSecondaryColor"],
                WidthRequest = 150,
                CornerRadius = new Thickness(5),
                FontSize = 18,
                Margin = new Thickness(0, 7, 0, 0)
            };
            checkInBtn.Clicked += CheckInClicked;
            startTimeRow.Children.Add(checkInBtn);
            startTimeSection.Children.Add(startTimeRow);
            mainGrid.Children.Add(startTimeSection);

            // End time
            var endTimeSection = new StackLayout();
            Grid.SetRow(endTimeSection, 6);
            Grid.SetColumnSpan(endTimeSection, 2);
            endTimeSection.Children.Add(new Label
            {
                Text = "End Time",
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            });

            var endTimeRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                HeightRequest = 62
            };
            endTimeCheckMark = new Label
            {
                Text = "\uE802",
                Style = (Style)resources["loginIconStyle"],
                TextColor = Color.Green,
                IsVisible = false
            };
            endTimeEntry = new TimePicker { Time = TimeSpan.FromHours(17) };
            endTimeRow.Children.Add(new SfTextInputLayout
            {
                Style = (Style)resources["inputLayout"],
                TrailingView = endTimeCheckMark,
                InputView = endTimeEntry
            });

            checkOutBtn = new SfButton
            {
                Text = "CHECK OUT",
                BorderWidth = 2,
                BorderColor = (Color)resources["obrolorSecondaryColor"],
                BackgroundColor = Color.White,
                TextColor = (Color)resources["obrolorSecondaryColor"],
                WidthRequest = 150,
                CornerRadius = new Thickness(5),
                FontSize = 18,
                Margin = new Thickness(0, 7, 0, 0)
            };
            checkOutBtn.Clicked += CheckOutClicked;
            endTimeRow.Children.Add(checkOutBtn);
            endTimeSection.Children.Add(endTimeRow);
            mainGrid.Children.Add(endTimeSection);

            // Time off
            var timeOffSection = new StackLayout();
            Grid.SetColumnSpan(timeOffSection, 2);
            Grid.SetRow(timeOffSection, 8);
            timeOffSection.Children.Add(new Label
            {
                Text = "Time Off",
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            });

            var timeOffRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            hoursEntry = new Entry
            {
                Placeholder = "Hours",
                HeightRequest = entryHeight,
                Keyboard = Keyboard.Numeric
            };
            timeOffRow.Children.Add(new SfTextInputLayout
            {
                Style = (Style)resources["inputLayout"],
                HelperText = "Hours",
                InputView = hoursEntry
            });

            minutesEntry = new Entry
            {
                Placeholder = "Minutes",
                HeightRequest = entryHeight,
                Keyboard = Keyboard.Numeric
            };
            timeOffRow.Children.Add(new SfTextInputLayout
            {
                Style = (Style)resources["inputLayout"],
                HelperText = "Minutes",
                InputView = minutesEntry
            });
            timeOffSection.Children.Add(timeOffRow);
            mainGrid.Children.Add(timeOffSection);

            // Create
            createBtn = new SfButton
            {
                Text = "\uE806 CREATE",
                Style = (Style)resources["submitBtn"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumnSpan(createBtn, 2);
            Grid.SetRow(createBtn, 10);
            mainGrid.Children.Add(createBtn);

            var body = new StackLayout { Padding = new Thickness(10) };
            body.Children.Add(header);
            body.Children.Add(errorMessage);
            body.Children.Add(mainGrid);

            Content = new Frame
            {
                WidthRequest = 500,
                CornerRadius = 15,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = body
            };
        }
    }
}
