/*
 * Builds the check-in/check-out view's whole visual tree in code: a date header with arrow
 * buttons, three location buttons with a duration label, two check buttons each with a time
 * picker, and a loading overlay. Controls the rest of the partial class needs are kept in fields
 * and get click handlers here. Several bind to CurrentTime, IsUpdate, CheckInTime and CheckOutTime
 * on the BindingContext. Colors, fonts and styles come from application resources, so those keys
 * must exist before InitializeComponent runs.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using QuataTix.Helpers;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Columns
{
    public partial class CheckInOutView : ContentView
    {
        private Grid mainGrid;
        private Label weekDayLabel;
        private Label dateLabel;
        private Label timeLabel;
        private SfButton leftArrrowDate;
        private SfButton rightArrrowDate;
        private SfButton locationOfficeBtn;
        private SfButton locationHomeBtn;
        private SfButton locationClientBtn;
        private Label accountedTimeLabel;
        /// <summary>
        /// Held apart from its label so only this span's text needs changing when the duration
        /// updates.
        /// </summary>
        private Span accountedTime;
        private SfButton checkInBtn;
        private SfTextInputLayout checkInLayout;
        private Label checkInCheckMark;
        private TimePicker checkInTime;
        private SfButton checkOutBtn;
        private SfTextInputLayout checkOutLayout;
        private Label checkOutCheckMark;
        private TimePicker checkOutTime;
        /// <summary>
        /// Hidden overlay spanning every root row and column; it is added last so it draws above
        /// the other content.
        /// </summary>
        private StackLayout loading;

        /// <summary>
        /// The unchecked cast means a resource of another type throws InvalidCastException.
        /// </summary>
        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Row 0 has zero height, and star rows 2 and 6 share leftover space, which centers the
        /// header, locations and check rows vertically between 10-unit side gutters.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = 0 });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = 90 });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            #region Date header
            mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });

            weekDayLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 25,
                TextColor = GetResource<Color>("obrolorSecondaryColor")
            };
            mainGrid.Children.Add(weekDayLabel, 1, 0);

            dateLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                TextColor = Color.Black
            };
            mainGrid.Children.Add(dateLabel, 1, 1);

            timeLabel = new Label
            {
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                TextColor = Color.Black
            };
            timeLabel.SetBinding(Label.TextProperty, "CurrentTime");
            mainGrid.Children.Add(timeLabel, 1, 2);

            leftArrrowDate = new SfButton
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uE815",
                BackgroundColor = Color.Transparent,
                TextColor = GetResource<Color>("obrolorSecondaryColor"),
                FontSize = 25,
                FontFamily = GetResource<string>("iconFont"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(10)
            };
            leftArrrowDate.Clicked += OnLeftArrowDateClicked;
            leftArrrowDate.SetBinding(VisualElement.IsEnabledProperty, "IsUpdate");
            mainGrid.Children.Add(leftArrrowDate, 0, 0);

            rightArrrowDate = new SfButton
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uE817",
                BackgroundColor = Color.Transparent,
                TextColor = GetResource<Color>("obrolorSecondaryColor"),
                FontSize = 25,
                FontFamily = GetResource<string>("iconFont"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(10)
            };
            rightArrrowDate.Clicked += OnRightArrowDateClicked;
            rightArrrowDate.SetBinding(VisualElement.IsEnabledProperty, "IsUpdate");
            mainGrid.Children.Add(rightArrrowDate, 2, 0);

            rootGrid.Children.Add(mainGrid, 1, 1);
            #endregion

            #region Location buttons
            var locationGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
            locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
            locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
            locationGrid.RowDefinitions.Add(new RowDefinition { Height = 80 });
            locationGrid.RowDefinitions.Add(new RowDefinition { Height = 15 });

            locationOfficeBtn = CreateLocationButton("Office", "office.png");
            locationOfficeBtn.Padding = new Thickness(0);
            locationOfficeBtn.Clicked += LocationOfficeClicked;
            locationGrid.Children.Add(locationOfficeBtn, 0, 0);

            locationHomeBtn = CreateLocationButton("Home", "home.png");
            locationHomeBtn.Clicked += LocationHomeClicked;
            locationGrid.Children.Add(locationHomeBtn, 1, 0);

            locationClientBtn = CreateLocationButton("Client", "client_site.png");
            locationClientBtn.Clicked += LocationClientClicked;
            locationGrid.Children.Add(locationClientBtn, 2, 0);

            var currentLocationLabel = new Label
            {
                Padding = new Thickness(15, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                TextColor = Color.FromHex("#757575"),
                Text = "Your current location"
            };
            locationGrid.Children.Add(currentLocationLabel, 0, 1);
            Grid.SetColumnSpan(currentLocationLabel, 3);

            accountedTime = new Span
            {
                Text = "",
                FontSize = 14,
                TextColor = Color.Black
            };
            var accountedTimeText = new FormattedString();
            accountedTimeText.Spans.Add(new Span { Text = "Time Duration: ", TextColor = Color.FromHex("#757575") });
            accountedTimeText.Spans.Add(accountedTime);

            accountedTimeLabel = new Label
            {
                FontSize = 12,
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = accountedTimeText
            };
            locationGrid.Children.Add(accountedTimeLabel, 0, 1);
            Grid.SetColumnSpan(accountedTimeLabel, 3);

            rootGrid.Children.Add(locationGrid, 1, 3);
            #endregion

            #region Check in / check out
            var checkGrid = new Grid();
            checkGrid.RowDefinitions.Add(new RowDefinition { Height = 70 });
            checkGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            checkGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            checkGrid.RowDefinitions.Add(new RowDefinition { Height = 70 });
            checkGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            checkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            checkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            checkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            checkInBtn = CreateCheckButton("CHECK IN");
            checkInBtn.Clicked += CheckInClicked;
            checkGrid.Children.Add(checkInBtn, 1, 0);

            checkInCheckMark = CreateCheckMark();
            checkInTime = new TimePicker();
            checkInTime.SetBinding(TimePicker.TimeProperty, "CheckInTime");
            checkInLayout = CreateTimeLayout("Check-in time", checkInCheckMark, checkInTime);
            checkGrid.Children.Add(checkInLayout, 1, 1);

            checkOutBtn = CreateCheckButton("CHECK OUT");
            checkOutBtn.Clicked += CheckOutClicked;
            checkGrid.Children.Add(checkOutBtn, 1, 3);

            checkOutCheckMark = CreateCheckMark();
            checkOutTime = new TimePicker();
            checkOutTime.SetBinding(TimePicker.TimeProperty, "CheckOutTime");
            checkOutLayout = CreateTimeLayout("Check-out time", checkOutCheckMark, checkOutTime);
            checkGrid.Children.Add(checkOutLayout, 1, 4);

            rootGrid.Children.Add(checkGrid, 1, 5);
            #endregion

            #region Loading
            var loadingContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            loadingContent.Children.Add(new ActivityIndicator
            {
                HeightRequest = 70,
                IsRunning = true,
                Color = Color.White
            });
            loadingContent.Children.Add(new Label
            {
                FontSize = 18,
                Text = "Loading...",
                TextColor = Color.White
            });

            var loadingFrame = new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = GetResource<Color>("loginBgColor"),
                HeightRequest = 150,
                WidthRequest = 150,
                Content = loadingContent
            };

            loading = new StackLayout
            {
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                Opacity = 1,
                VerticalOptions = LayoutOptions.Center
            };
            AbsoluteLayout.SetLayoutBounds(loading, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loading, AbsoluteLayoutFlags.All);
            loading.Children.Add(loadingFrame);

            rootGrid.Children.Add(loading, 0, 3, 0, 7);
            #endregion

            Content = rootGrid;
        }

        /// <summary>
        /// Each 80x80 button sits centered in a 100-wide column, leaving spacing between buttons.
        /// </summary>
        private static SfButton CreateLocationButton(string text, string image)
        {
            return new SfButton
            {
                CornerRadius = new Thickness(7),
                Text = text,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                ImageSource = image,
                ShowIcon = true,
                ImageWidth = 40,
                HeightRequest = 80,
                WidthRequest = 80,
                BorderWidth = 2,
                BorderColor = GetResource<Color>("disabledColor"),
                BackgroundColor = Color.White,
                ImageAlignment = Alignment.Top
            };
        }

        private static SfButton CreateCheckButton(string text)
        {
            return new SfButton
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = text,
                BackgroundColor = GetResource<Color>("successColor"),
                TextColor = Color.White,
                WidthRequest = 500,
                CornerRadius = new Thickness(7),
                FontSize = 25,
                FontAttributes = FontAttributes.Bold
            };
        }

        private static Label CreateCheckMark()
        {
            return new Label
            {
                Text = "\uE802",
                Style = GetResource<Style>("loginIconStyle"),
                TextColor = Color.Green,
                IsVisible = false
            };
        }

        /// <summary>
        /// The check mark becomes the trailing view and stays hidden until other code shows it.
        /// </summary>
        private static SfTextInputLayout CreateTimeLayout(string helperText, Label checkMark, TimePicker timePicker)
        {
            return new SfTextInputLayout
            {
                HelperText = helperText,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 500,
                ContainerBackgroundColor = GetResource<Color>("formFieldGreen"),
                Style = GetResource<Style>("inputLayout"),
                TrailingView = checkMark,
                InputView = timePicker
            };
        }
    }
}
