/*
 * Code-behind for the phone main page, which has tabbed columns for projects, time sheets,
 * expenses and notifications, a sidebar drawer and a floating action menu. The constructor wires
 * the column views' tap and long-press events and loads a sound effect. It also fills the
 * time-sheet week dropdown with open weeks and subscribes to MessagingCenter messages from form
 * pages, column views and the view model. On Android it also opens a SignalR hub connection whose
 * pushes refresh the token and broadcast reload messages. The tab handlers recolour the tab strip
 * and set filter strings on the view model. The scroll handlers send "load more" messages, guarded
 * by flags that the matching "loaded" subscriptions clear.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TabView;
using QuataTix.Helpers;
using QuataTix.Models.TimeSheets;
using QuataTix.Services;
using QuataTix.Services.Auth;
using QuataTix.ViewModels.Phone;
using QuataTix.Views.Columns;
using QuataTix.Models.Notification;
using Xamanimation.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System.Threading.Tasks;
using Plugin.SimpleAudioPlayer;
using System.Reflection;
using Microsoft.AspNetCore.SignalR.Client;
using TapEventArgs = MR.Gestures.TapEventArgs;

namespace QuataTix.Views.Phone
{
	public partial class PhoneMainPage : ContentPage
	{
		private string volumeIcon = "\ue812";
		private PhoneMainPageViewModel _viewModel;
		private DeviceConnectionService _deviceConnectionService;
		private HubConnection _hubConnection;
		private QuataTix.Assets.UIHelpers.NotificationGridTemplateContainer selectedNotification;
		/// <summary>
		/// Both services are resolved from App.Container as field initializers, so they exist
		/// before the constructor body runs; the iOS branch at the end of the constructor relies on
		/// BackgroundWorker already being set.
		/// </summary>
		private IBackgroundWorker BackgroundWorker = App.Container.GetInstance<IBackgroundWorker>();
		private ILocationService WorkerGps = App.Container.GetInstance<ILocationService>();
		private double screenHeight;
		/// <summary>
		/// Each flag is set when a "load more" message is sent and cleared only by its "time sheets
		/// loaded", "expenses loaded" or "notifications loaded" subscription, so scroll events
		/// arriving in between send nothing.
		/// </summary>
		private bool isLoadingMoreTimeSheets, isLoadingMoreNotifications, isLoadingMoreExpenses;
		/// <summary>
		/// These colours are read from application resources at construction, and each cast
		/// requires the key to exist and hold a Color.
		/// </summary>
		private Color fieldColor = (Color)Application.Current.Resources["formFieldGreen"];
		private Color systemxSecondaryColor = (Color)Application.Current.Resources["systemxSecondaryColor"];
		private Color disabledColor = (Color)Application.Current.Resources["disabledColor"];
		public PhoneMainPage ()
		{
			InitializeComponent ();
			_viewModel = new PhoneMainPageViewModel ();
			_deviceConnectionService = new DeviceConnectionService ();
			// The height of the current MainPage is captured once here and used below, off iOS, to
			// give each column row a fixed absolute height.
			screenHeight = Application.Current.MainPage.Height;
			BindingContext = _viewModel;
			projectsColumnView.ProjectTapped += ProjectTapped;
			projectsColumnView.ProjectLongPressing += ProjectLongPressing;

			timeSheetsColumnView.TimeSheetRecordTapped += TimeSheetRecordTapped;
			timeSheetsColumnView.TimeSheetSummaryTapped += TimeSheetSummaryTapped;
			timeSheetsColumnView.TimeSheetSummaryLongPressing += TimeSheetSummaryLongPressing;

			expensesColumnView.ExpenseEntryTapped += ExpenseEntryTapped;
            expensesColumnView.ExpenseReportLongPressing += ExpenseReportLongPressing;

			notificationColumnView.NotificationTapped += NotificationTapped;
            notifcalendar.SelectionChanged += NotificationCalendarChanged;

            // The embedded mp3 is loaded once into the player; the manifest resource name must
            // match the embedded path exactly for a stream to be returned.
            _audioPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            var assembly = GetType().Assembly;
            Stream stream = assembly.GetManifestResourceStream("QuataTix.Assets.SoundEffects.appointed.mp3");
            _audioPlayer.Load(stream);

            // The week dropdown starts out filled with weeks of open status.
            var openStatusId = (int)Models.TimeSheetStatus.Open;
            PopulateWeeks(openStatusId);
			// Set Layout //
			SetLayout ();
			// After a project is added, the column view posts this message and the list container
			// scrolls until the last loaded project is visible, if there is one.
			MessagingCenter.Subscribe<ProjectsColumnView> (this, "scroll to new project", async(sender) => {
				var lastLoadedProject = projectsColumnView.lastLoadedProject;
				if(lastLoadedProject != null){
					await projectsListContainer.ScrollToAsync(lastLoadedProject, ScrollToPosition.MakeVisible, true);
				}
			});

			// MessagingCenter keys subscriptions on the sender type, so each form page needs its
			// own subscription; all of them reuse BackgroundTapped with placeholder arguments to
			// close the menu only while its backdrop is visible.
			MessagingCenter.Subscribe<PhoneProjectFormPage> (this, "close action button menu", (sender) => {
				if(fabBg.IsVisible) { BackgroundTapped(new object(), new TapEventArgs()); }
			});

			MessagingCenter.Subscribe<PhoneTimeSheetRecordFormPage> (this, "close action button menu", (sender) => {
				if(fabBg.IsVisible) { BackgroundTapped(new object(), new TapEventArgs()); }
			});

			MessagingCenter.Subscribe<PhoneTimeSheetSummaryFormPage> (this, "close action button menu", (sender) => {
				if(fabBg.IsVisible) { BackgroundTapped(new object(), new TapEventArgs()); }
			});

			MessagingCenter.Subscribe<PhoneExpenseFormPage> (this, "close action button menu", (sender) => {
				if(fabBg.IsVisible) { BackgroundTapped(new object(), new TapEventArgs()); }
			});

			MessagingCenter.Subscribe<TimeSheetsColumnView> (this, "time sheets loaded", async(sender) => {
				isLoadingMoreTimeSheets = false;
			});

			MessagingCenter.Subscribe<ExpensesColumnView> (this, "expenses loaded", async(sender) => {
				isLoadingMoreExpenses = false;
			});

			// After a new expense the menu is closed and the expenses column is switched to its
			// open tab, so the new entry's tab is the one shown.
			MessagingCenter.Subscribe<PhoneExpenseFormPage> (this, "expense entry created", (sender) => {
				if(fabBg.IsVisible) { BackgroundTapped(new object(), new TapEventArgs()); }
				ShowSuccess("Expense entry created.");
				UpdateExpensesColumn(expensesOpenTab);
			});

			MessagingCenter.Subscribe<PhoneExpenseFormPage> (this, "expense entry updated", (sender) => {
				ShowSuccess("Expense entry updated.");
			});

			MessagingCenter.Subscribe<PhoneLayoutPage> (this, "load layout", (sender) => {
				SetLayout ();
			});

			MessagingCenter.Subscribe<PhoneMainPageViewModel> (this, "toggle drawer", (sender) => {
				sidebar.ToggleDrawer ();
			});

			// The button is hidden only when isOpen is false and a tab titled "checkInOutTab"
			// exists. With isOpen true, or with no such tab, the early return is skipped and the
			// button is shown.
			MessagingCenter.Subscribe<PhoneMainPageViewModel,bool> (this, "toggle floating btn", (sender,isOpen) => {
				if(!isOpen){
					if(tabView.Items.Where(x => x.Title == "checkInOutTab").ToList().Count > 0){
						floatingActionBtn.IsVisible = false;
						return;
					}
				}
                floatingActionBtn.IsVisible = true;
			});


			MessagingCenter.Subscribe<CheckInOutView,string> (this, "show error", (sender,msg) => {
				ShowError(msg);
			});

			MessagingCenter.Subscribe<CheckInOutView,bool> (this, "loading", (sender,isLoading) => {
				loading.IsVisible = isLoading;
			});

            // The hub connection is created only on Android, and the hub URL is built from the
            // active user's environment.
            if (Device.RuntimePlatform == "Android")
            {
                
            var connection = new Uri(Constants.GenerateSignalrUrl(SxAppConfig.ActiveUser.Environment));
                _hubConnection = new HubConnectionBuilder()
                    .WithUrl(connection)
                    .WithAutomaticReconnect()
                    .Build();

                ConnectToHub();

                _hubConnection.On<string, string>("ReceiveMessage", (user, message) =>
                {
                });

                // Hub callbacks are marshalled to the main thread before the UI is touched; each
                // push refreshes the token, asks both lists to reload and plays the notification
                // sound.
                _hubConnection.On<string>("SyncNotifications", message =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RefreshToken();
                        MessagingCenter.Send(this, "reload notifications list");
                        MessagingCenter.Send(this, "reload projects list");
                        PlayNotificationSound();
                    });
                });

                // This push reloads only the projects list and plays no sound.
                _hubConnection.On<string>("refresh projects", message =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RefreshToken();
                        MessagingCenter.Send(this, "reload projects list");
                    });
                });
            }


            // This restores the unread look on the last tapped notification and sends an
            // unacknowledge request for it. It assumes the container's first child is a Grid whose
            // first child is the coloured BoxView bar, and it bolds the first Label only for the
            // "small" size.
            MessagingCenter.Subscribe<NotificationPage>(this,"mark unread",(sender) => {
                if (selectedNotification == null) { return; }
                var gridChildren = (Grid)selectedNotification.Children[0];
                var bar = (BoxView)gridChildren.Children[0];
                if(selectedNotification.Size == "small")
                    VisualTreeHelper.GetChildren<Label>(gridChildren).First().FontAttributes = FontAttributes.Bold;

                bar.BackgroundColor = Color.FromHex("#513E81");

                Services.NotificationsService.SubmitAcknowledgement(
                    selectedNotification.Notification,
                    false,
                    (int)OperationToPerform.Unacknowledge);
             
                // The local IsAcknowledged flag is cleared after the request is submitted, so the
                // model matches the restyled tile.
                selectedNotification.Notification.IsAcknowledged = false;
            });

            // When a notification page finishes loading, the paging flag is cleared and the date
            // calendar is hidden again.
            MessagingCenter.Subscribe<NotificationsColumnView>(this, "notifications loaded", (sender) => {
                isLoadingMoreNotifications = false;
                notifcalendar.IsVisible = false;
            });
			// On platforms other than iOS, each column row gets the screen height minus its tab
			// row height; for example, 640 minus a 48 tab row gives an absolute row of 592.
			if(Device.RuntimePlatform == "iOS"){
				columnHeader.Height = 0;
                navDrawerTouchArea.Width = 1;
			}else{
				columnHeader.Height = 0;
                navDrawerTouchArea.Width = 0;
				projectColumnRow.Height = new GridLength(screenHeight - projectTabsRow.Height.Value, GridUnitType.Absolute);
				timesheetsColumnRow.Height = new GridLength(screenHeight - timesheetsTabsRow.Height.Value, GridUnitType.Absolute);
				notificationsColumnRow.Height = new GridLength(screenHeight - notificationsTabsRow.Height.Value, GridUnitType.Absolute);
				expensesColumnRow.Height = new GridLength(screenHeight - expensesTabsRow.Height.Value,GridUnitType.Absolute);
			}

            if (Device.RuntimePlatform == "iOS")
            {
                BackgroundWorker.StartWorker(BackgroundWork);
            }
        }

        /// <summary>
        /// The GPS is created on the main thread, but the returned task completes at once without
        /// waiting for that work to run.
        /// </summary>
        private Task BackgroundWork()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                WorkerGps.CreateGps(false);
            });
            return Task.CompletedTask;
        }
        /// <summary>
        /// The calendar's selected range is passed straight to the notification column, which does
        /// the filtering.
        /// </summary>
        void NotificationCalendarChanged(object sender, Syncfusion.SfCalendar.XForms.SelectionChangedEventArgs e)
        {
            var calendar = sender as SfCalendar;
			notificationColumnView.SelectedRange = calendar.SelectedRange;
        }
        /// <summary>
        /// This is async void, so callers such as the hub handlers do not wait for it; after the
        /// refresh, an invalid token pushes the login page for the active user.
        /// </summary>
        private async void RefreshToken()
        {
            await Authentication.RefreshToken();

            if (!Authentication.IsActiveTokenValid())
            {
                await Navigation.PushAsync(new LoginPage(SxAppConfig.ActiveUser));
            }
        }

		/// <summary>
		/// The token is refreshed before base.OnAppearing runs, and an invalid token then pushes
		/// the login page.
		/// </summary>
		protected override async void OnAppearing(){
            await Authentication.RefreshToken();
			base.OnAppearing ();

            if (!Authentication.IsActiveTokenValid())
            {
                Navigation.PushAsync(new LoginPage(SxAppConfig.ActiveUser));
            }

			sidebarSxLogo.Source = ImageSource.FromResource ("QuataTix.Assets.Images.sx_logo.png");
			RenderSidebarEnvironments ();

			// The subordinate tab and its border are shown, in grid column 2, only for authorized
			// users.
			if (Authentication.IsUserAuthorized()) {
				subordinateTabBorder.IsVisible = true;
				Grid.SetColumn (subordinateTabBorder, 2);
                subordinateTab.IsVisible = true;
                Grid.SetColumn(subordinateTab, 2);
			}

            LoadSettings();

			// This message asks for the current check-in/out state each time the page appears.
			MessagingCenter.Send<PhoneMainPage>(this,"get check in-out");
		}

		/// <summary>
		/// The three checks are independent. The tapped tab gets the selected colour and sets
		/// SelectedProjectType, and each other tab is reset to the transparent background and grey
		/// text, so only one tab stays highlighted.
		/// </summary>
		void ProjectTabTapped(object sender, TapEventArgs e){
			var tab = sender as StackLayout;
			var transparentBg = (Color)Application.Current.Resources["loginBgColor"];
            var selectedColor = (Color)Application.Current.Resources["systemxTertiaryColor"];
            if (tab.Equals(personalTab))
			{
				_viewModel.SelectedProjectType = "personal";
				personalTabBorder.BackgroundColor = selectedColor;
				personalTabLbl.TextColor = selectedColor;
				headingProjects.Text = "PROJECTS";
			}
			else
			{
				personalTabBorder.BackgroundColor = transparentBg;
				personalTabLbl.TextColor = Color.FromHex("#DBDBDB");
			}

			if (tab.Equals(subordinateTab))
			{
				_viewModel.SelectedProjectType = "subordinate";
				subordinateTabBorder.BackgroundColor = selectedColor;
				subordinateTabLbl.TextColor = selectedColor;
				headingProjects.Text = "PROJECTS";
			}
			else
			{
				subordinateTabBorder.BackgroundColor = transparentBg;
				subordinateTabLbl.TextColor = Color.FromHex("#DBDBDB");
			}

			if (tab.Equals(teamTab))
			{
				_viewModel.SelectedProjectType = "team";
				teamTabBorder.BackgroundColor = selectedColor;
				teamTabLbl.TextColor = selectedColor;
				headingProjects.Text = "PROJECTS";
			}
			else
			{
				teamTabBorder.BackgroundColor = transparentBg;
				teamTabLbl.TextColor = Color.FromHex("#DBDBDB");
			}

		}

		/// <summary>
		/// Besides recolouring, the selected time-sheet tab reloads the week dropdown with weeks of
		/// the matching status.
		/// </summary>
		void TimeSheetTabTapped(object sender, TapEventArgs e){
			var tab = sender as StackLayout;
			var transparentBg = (Color)Application.Current.Resources["loginBgColor"];
            var selectedColor = (Color)Application.Current.Resources["systemxTertiaryColor"];
            var openStatusId = (int)Models.TimeSheetStatus.Open;
			var closedStatusId = (int)Models.TimeSheetStatus.Closed;
			var submittedStatusId = (int)Models.TimeSheetStatus.Submitted;

			if (tab.Equals(timeSheetsOpenTab))
			{
				_viewModel.SelectedTimeSheetType = "open";
				timeSheetsOpenTabBorder.BackgroundColor = selectedColor;
				timeSheetsOpenTabLbl.TextColor = selectedColor;
				PopulateWeeks(openStatusId);
			}
			else
			{
				timeSheetsOpenTabBorder.BackgroundColor = transparentBg;
				timeSheetsOpenTabLbl.TextColor = Color.FromHex("#DBDBDB");
			}

			if (tab.Equals(timeSheetsSubmittedTab))
			{
				_viewModel.SelectedTimeSheetType = "submitted";
				timeSheetsSubmittedTabBorder.BackgroundColor = selectedColor;
				timeSheetsSubmittedTabLbl.TextColor = selectedColor;
				PopulateWeeks(submittedStatusId);
			}
			else
			{
				timeSheetsSubmittedTabBorder.BackgroundColor = transparentBg;
				timeSheetsSubmittedTabLbl.TextColor = Color.FromHex("#DBDBDB");
			}

			if (tab.Equals(timeSheetsClosedTab))
			{
				_viewModel.SelectedTimeSheetType = "closed";
				timeSheetsClosedTabBorder.BackgroundColor = selectedColor;
				timeSheetsClosedTabLbl.TextColor = selectedColor;
				PopulateWeeks(closedStatusId);
			}
			else
			{
				timeSheetsClosedTabBorder.BackgroundColor = transparentBg;
				timeSheetsClosedTabLbl.TextColor = Color.FromHex("#DBDBDB");
			}
		}

		void ExpensesTabTapped(object sender, TapEventArgs e){
			var tab = sender as StackLayout;
			UpdateExpensesColumn(tab);
		}

		void NotificationsTabTapped(object sender, TapEventArgs e){
			var tab = sender as StackLayout;
			UpdateNotificationsColumn(tab);
		}

		/// <summary>
		/// Only the date tab shows the calendar and changes the heading to "DATE"; choosing "all"
		/// or "new" hides the calendar again.
		/// </summary>
		void UpdateNotificationsColumn(StackLayout tab){
			var transparentBg = (Color)Application.Current.Resources["loginBgColor"];
			var selectedColor = (Color)Application.Current.Resources["systemxTertiaryColor"];
			if (tab.Equals(notificationsAllTab))
			{
				_viewModel.SelectedNotificationFilter = "all";
				notificationsAllTabBorder.BackgroundColor = selectedColor;
				notificationsAllTabLbl.TextColor = selectedColor;
				headingNotifications.Text = "NOTIFICATIONS";
			}
			else
			{
				notificationsAllTabBorder.BackgroundColor = transparentBg;
				notificationsAllTabLbl.TextColor = Color.FromHex("#DBDBDB");
			}

			if (tab.Equals(notificationsNewTab))
			{
				_viewModel.SelectedNotificationFilter = "new";
				notificationsNewTabBorder.BackgroundColor = selectedColor;
				notificationsNewTabLbl.TextColor = selectedColor;
				headingNotifications.Text = "NOTIFICATIONS";
			}
			else
			{
				notificationsNewTabBorder.BackgroundColor = transparentBg;
				notificationsNewTabLbl.TextColor = Color.FromHex("#DBDBDB");
			}

			if (tab.Equals(notificationsDateTab))
			{
				_viewModel.SelectedNotificationFilter = "date";
				notificationsDateTabBorder.BackgroundColor = selectedColor;
				notificationsDateTabLbl.TextColor = selectedColor;
                notifcalendar.IsVisible = true;
                headingNotifications.Text = "DATE";
			}
			else
			{
				notificationsDateTabBorder.BackgroundColor = transparentBg;
				notificationsDateTabLbl.TextColor = Color.FromHex("#DBDBDB");
                notifcalendar.IsVisible = false;
			}
		}

		/// <summary>
		/// This is shared by tab taps and by the "expense entry created" subscription, which passes
		/// expensesOpenTab directly.
		/// </summary>
		void UpdateExpensesColumn(StackLayout tab){
			var transparentBg = (Color)Application.Current.Resources["loginBgColor"];
			var selectedColor = (Color)Application.Current.Resources["systemxTertiaryColor"];
			if (tab.Equals(expensesOpenTab))
			{
				_viewModel.SelectedExpensesType = "open";
				expensesOpenTabBorder.BackgroundColor = selectedColor;
				expensesOpenTabLbl.TextColor = selectedColor;
                headingExpense.Text = "EXPENSES";
			}
			else
			{
				expensesOpenTabBorder.BackgroundColor = transparentBg;
				expensesOpenTabLbl.TextColor = Color.FromHex("#DBDBDB");
			}

			if (tab.Equals(expensesSubmittedTab))
			{
				_viewModel.SelectedExpensesType = "submitted";
				expensesSubmittedTabBorder.BackgroundColor = selectedColor;
				expensesSubmittedTabLbl.TextColor = selectedColor;
                headingExpense.Text = "EXPENSES";
			}
			else
			{
				expensesSubmittedTabBorder.BackgroundColor = transparentBg;
				expensesSubmittedTabLbl.TextColor = Color.FromHex("#DBDBDB");
			}

			if (tab.Equals(expensesClosedTab))
			{
				_viewModel.SelectedExpensesType = "closed";
				expensesClosedTabBorder.BackgroundColor = selectedColor;
				expensesClosedTabLbl.TextColor = selectedColor;
                headingExpense.Text = "EXPENSES";
			}
			else
			{
				expensesClosedTabBorder.BackgroundColor = transparentBg;
				expensesClosedTabLbl.TextColor = Color.FromHex("#DBDBDB");
			}
		}

		/// <summary>
		/// ContentSize.Height minus Height is the largest scroll offset, so loading starts only
		/// when ScrollY has reached it. With 2000 of content in a 600 view, ScrollY must reach
		/// 1400.
		/// </summary>
		void LoadMoreTimeSheets(object sender, ScrolledEventArgs e) {
			var scrollView = sender as ScrollView;
			if (scrollView == null) {
				return;
			}

			var shouldLoadMore = !(scrollView.ContentSize.Height - scrollView.Height > e.ScrollY);
			if (!shouldLoadMore) {
				return;
			}

			if (isLoadingMoreTimeSheets) {
				return;
			}

			isLoadingMoreTimeSheets = true;
			MessagingCenter.Send<PhoneMainPage>(this,"load more time sheets");
		}

		void LoadMoreExpenses(object sender, ScrolledEventArgs e) {
			var scrollView = sender as ScrollView;
			if (scrollView == null) {
				return;
			}

			// The +1 allows one unit of tolerance. With a 1400 maximum offset, a ScrollY of 1399.5
			// triggers here, since 1400 > 1400.5 is false, but not in LoadMoreTimeSheets.
			var shouldLoadMore = !(scrollView.ContentSize.Height - scrollView.Height > e.ScrollY + 1);
			if (!shouldLoadMore) {
				return;
			}

			if (isLoadingMoreExpenses) {
				return;
			}

			isLoadingMoreExpenses = true;
			MessagingCenter.Send<PhoneMainPage>(this,"load more expenses");
		}

        void LoadMoreNotifications(object sender, ScrolledEventArgs e)
        {
            var scrollView = sender as ScrollView;
            if (scrollView == null)
            {
                return;
            }

            // The bottom test and the +1 tolerance are the same as for expenses; only the flag and
            // the message differ.
            var shouldLoadMore = !(scrollView.ContentSize.Height - scrollView.Height > e.ScrollY + 1);
            if (!shouldLoadMore)
            {
                return;
            }

            if (isLoadingMoreNotifications)
            {
                return;
            }

            isLoadingMoreNotifications = true;
            MessagingCenter.Send<PhoneMainPage>(this, "load more notifications");
        }

		/// <summary>
		/// Each week is labelled "WEEK n - start to end", with both dates as uppercased abbreviated
		/// month, two-digit day and four-digit year. SelectedItem is cleared before the new
		/// DataSource is set, so no old selection carries over. Any exception is swallowed and
		/// leaves the dropdown as it was.
		/// </summary>
		async void PopulateWeeks(int statusId){
			try{
				List<TimeSheetWeekReadModel> weeks = await TimeSheetsService.GetWeeks(statusId);
				weeks.ForEach(x => x.Name = string.Format("WEEK {0} - {1} to {2}",x.WeekNumber,x.WeekFirstDay.ToString("MMM dd, yyyy").ToUpper(),x.WeekLastDay.ToString("MMM dd, yyyy").ToUpper()));
				timeSheetWeekDropdown.SelectedItem = null;
				timeSheetWeekDropdown.DataSource = weeks;
				timeSheetWeekDropdown.DisplayMemberPath = "Name";
			}catch(Exception){

			}
		}

		/// <summary>
		/// A null or non-week selection sends a default DateTime, DateTime.MinValue, with the "read
		/// time sheets" message instead of a week's first day.
		/// </summary>
		void ReadTimeSheets(object sender,Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e){
			try{
				var selectedWeek = e.Value as TimeSheetWeekReadModel;
				var startDate = selectedWeek?.WeekFirstDay ?? new DateTime();

				MessagingCenter.Send<PhoneMainPage,DateTime>(this,"read time sheets", startDate);
			}catch(Exception){
			}
		}


	}
}
