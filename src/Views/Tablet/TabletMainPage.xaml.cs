/*
 * Code-behind for the tablet dashboard page. The constructor connects the landscape and portrait
 * column views to shared gesture handlers and subscribes to MessagingCenter messages from popups
 * and columns. Those messages drive one loading spinner through a set of per-column flags, show
 * success or error banners, and close the floating action menu. On Android it also opens a SignalR
 * hub connection whose "SyncNotifications" messages refresh the token, ask the lists to reload and
 * play a sound. Each time the page appears it refreshes the token, restores the layout and volume,
 * and rebuilds the sidebar's environment list from SQLite. The scroll handlers ask the columns for
 * another page once the user reaches the bottom.
 */
using SimpleInjector;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.SfNavigationDrawer.XForms;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TabView;
using Microsoft.AspNetCore.SignalR.Client;
using Plugin.SimpleAudioPlayer;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using QuataTix.Assets.UIHelpers;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Services;
using QuataTix.Services.Auth;
using QuataTix.ViewModels.Tablet;
using QuataTix.Views.Columns;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamanimation;
using Xamanimation.Helpers;
using Newtonsoft.Json;
using Constants = QuataTix.Services.Constants;

namespace QuataTix.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabletMainPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and set as the page's BindingContext. The "expense entry
        /// created" handler also reads its ExpenseTypeOptions.
        /// </summary>
        TabletMainPageViewModel _viewModel;
        private DeviceConnectionService _deviceConnectionService;
        /// <summary>
        /// Built only when running on Android, so it stays null on other platforms. Its Closed
        /// event reconnects through ConnectToHub.
        /// </summary>
        private HubConnection _hubConnection;
        /// <summary>
        /// The "mark unread" handler reads this card's first child grid and its Notification. It
        /// must therefore point at a rendered card before that message arrives.
        /// </summary>
        private NotificationGridTemplateContainer selectedNotification;
        /// <summary>
        /// Set to true by the "layout loading" message. It is one of the flags that keep the
        /// spinner visible in ToggleLoadingSpinner.
        /// </summary>
        private bool layoutBeingChanged;

        // sound variables    
        ISimpleAudioPlayer _audioPlayer;

        string volumeIcon = "\uE812";

        // Loading of popup screens
        private bool projectsLoading = true;
        /// <summary>
        /// All four start as true, so the spinner stays up until each column sends its own "loaded"
        /// message.
        /// </summary>
        private bool timesheetsLoading = true;
        private bool notificationsLoading = true;
        private bool expensesLoading = true;
        /// <summary>
        /// The spinner is visible while any flag is true. For example, after "projects loaded"
        /// clears projectsLoading, the spinner stays up if timesheetsLoading is still true. Each
        /// "started loading" message sets a flag and calls this method, and each "loaded" message
        /// clears one.
        /// </summary>
        public void ToggleLoadingSpinner()
        {
            // The CheckInOutView "loading" message writes IsVisible directly without touching
            // these flags. The next call here replaces that value with the flag result.
            loading.IsVisible = projectsLoading || timesheetsLoading || notificationsLoading || expensesLoading || layoutBeingChanged || newItemBeingAdded;
        }

        /// <summary>
        /// Read from application resources when the page is created. These keys must exist in
        /// Application.Current.Resources before construction, because the cast to the Color struct
        /// cannot take a missing value.
        /// </summary>
        private Color fieldColor = (Color)Application.Current.Resources["formFieldGreen"];
        private Color obrolorSecondaryColor = (Color)Application.Current.Resources["obrolorSecondaryColor"];
        private Color disabledColor = (Color)Application.Current.Resources["disabledColor"];

        /// <summary>
        /// Rebuilds the sidebar's environment cards from every UserModel row in the local database.
        /// OnAppearing calls it each time the page shows, so clearing first keeps cards from piling
        /// up as duplicates.
        /// </summary>
        public void RenderSidebarEnvironments()
        {
            envContainer.Children.Clear();

            // The connection is opened, read in full and closed before any UI is built, so no
            // database handle stays open across the loop.
            SQLiteConnection db = new SQLiteConnection(SxAppConfig.DatabaseLocation);

            List<UserModel> users = db.Table<UserModel>().ToList();

            db.Close();

            for (int i = 0; i < users.Count(); i++)
            {
                // Only the dates are compared, so a token whose expiry date is today already
                // counts as expired. For example, an expiry at 23:00 today with the clock at 09:00
                // still gives expired = true.
                bool expired = users[i].TokenExpirationDate.Date <= DateTime.Now.Date;
                // A card is the active session only when both Email and Environment match the
                // active user. The same email in another environment is not active.
                bool activeSession = users[i].Email == SxAppConfig.ActiveUser.Email && users[i].Environment == SxAppConfig.ActiveUser.Environment;

                EnvironmentFrameTemplateContainer environmentFrameContainer = new EnvironmentFrameTemplateContainer(users[i]);
                EnvironmentFrameTemplate environmentFrameTemplate = new EnvironmentFrameTemplate(users[i], activeSession, expired, false);

                environmentFrameContainer.Children.Add(environmentFrameTemplate.FrameTemplate);

                // Expired cards send a tap to ReAuthenticate and valid ones to
                // NavigateToEnvironment. Each card gets exactly one of the two handlers.
                if (expired)
                {
                    environmentFrameContainer.Tapped += (s, e) =>
                    {
                        ReAuthenticate(s, e);
                    };
                }

                else
                {
                    environmentFrameContainer.Tapped += (s, e) =>
                    {
                        NavigateToEnvironment(s, e);
                    };
                }

                envContainer.Children.Add(environmentFrameContainer);
            }
        }

        /// <summary>
        /// InitializeComponent must run first, because every following line uses controls declared
        /// in XAML. The tab fields at the end index into tabView.Items, which XAML fills.
        /// </summary>
        public TabletMainPage()
        {
            InitializeComponent();

            /* potrait and landscape columns' event subscriptions occurs */

            // projects

            landscapeProjectsColumnView.ProjectLongPressing += ProjectLongPressing;
            // Landscape and portrait column views share the same handlers, so whichever
            // orientation is shown, each gesture ends in one method.
            landscapeProjectsColumnView.ProjectLongPressed += ProjectLongPressed;
            landscapeProjectsColumnView.ProjectDragging += ProjectDragging;
            landscapeProjectsColumnView.ProjectDropped += ProjectDropped;
            landscapeProjectsColumnView.ProjectTapped += ProjectTapped;

            portraitProjectsColumnView.ProjectLongPressing += ProjectLongPressing;
            portraitProjectsColumnView.ProjectLongPressed += ProjectLongPressed;
            portraitProjectsColumnView.ProjectDragging += ProjectDragging;
            portraitProjectsColumnView.ProjectDropped += ProjectDropped;
            portraitProjectsColumnView.ProjectTapped += ProjectTapped;

            // time sheets

            landscapeTimeSheetsColumnView.TimeSheetRecordTapped += TimeSheetRecordTapped;
            landscapeTimeSheetsColumnView.TimeSheetSummaryTapped += TimeSheetSummaryTapped;
            landscapeTimeSheetsColumnView.TimeSheetSummaryLongPressing += TimeSheetSummaryLongPressing;

            portraitTimeSheetsColumnView.TimeSheetRecordTapped += TimeSheetRecordTapped;
            portraitTimeSheetsColumnView.TimeSheetSummaryTapped += TimeSheetSummaryTapped;
            portraitTimeSheetsColumnView.TimeSheetSummaryLongPressing += TimeSheetSummaryLongPressing;

            // notifications

            notificationsColumnView.NotificationTapped += NotificationTapped;
            notificationsTypeDropdown.SelectionChanged += GetDateRange;
            notifcalendar.SelectionChanged += NotificationCalendarChanged;

            // expenses

            landscapeExpensesColumnView.ExpenseEntryTapped += ExpenseEntryTapped;
            landscapeExpensesColumnView.ExpenseReportLongPressing += ExpenseReportLongPressing;

            portraitExpensesColumnView.ExpenseEntryTapped += ExpenseEntryTapped;
            portraitExpensesColumnView.ExpenseReportLongPressing += ExpenseReportLongPressing;

            /* getting the current height or width of the device */

            screenWidth = this.Width;
            // At construction the page has not been laid out, so Width and Height still hold the
            // Xamarin.Forms default of -1. The "scroll to new project" handler compares these two
            // fields to choose an orientation.
            screenHeight = this.Height;

            _viewModel = new TabletMainPageViewModel();
            _deviceConnectionService = new DeviceConnectionService();

            BindingContext = _viewModel;

            // bindings 
            loading.BindingContext = landscapeProjectsColumnView.viewModel;
            // This assignment replaces the one above it, so the IsLoading binding reads from the
            // portrait column's view model.
            loading.BindingContext = portraitProjectsColumnView.viewModel;
            loading.SetBinding(IsVisibleProperty, "IsLoading");
            dragInitiated = false;

            // audio player
            _audioPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            // The manifest resource name must match the embedded file's namespace path. Otherwise
            // the stream is null and no sound is loaded.
            var audioStream = this.GetType().Assembly.GetManifestResourceStream("QuataTix.Assets.SoundEffects.appointed.mp3");
            _audioPlayer.Load(audioStream);


            // Subscriptions are keyed by sender type, argument type and message text. The same
            // text, such as "started loading", registered for different sender types is therefore
            // handled separately. ToggleActionMenu gets placeholder sender and args because it has
            // an event-handler signature.
            MessagingCenter.Subscribe<TimeSheetRecordPopupView>(this, "new time sheet record added", async (sender) =>
            {
                // The menu is toggled only while fabBg is visible, so a menu that is already
                // closed is not toggled again.
                if (fabBg.IsVisible)
                {
                    ToggleActionMenu(new object(), new EventArgs());
                }

                ShowSuccess("Successfully added time sheet record.");
            });

            MessagingCenter.Subscribe<TimeSheetRecordPopupView>(this, "time sheet record updated", async (sender) =>
            {
                ShowSuccess("Successfully updated time sheet record.");
            });

            MessagingCenter.Subscribe<TimeSheetSummaryPopupView>(this, "new daily time sheet added", async (sender) =>
            {
                if (fabBg.IsVisible)
                {
                    ToggleActionMenu(new object(), new EventArgs());
                }

                ShowSuccess("Successfully added daily time sheet.");
            });

            MessagingCenter.Subscribe<TimeSheetSummaryPopupView>(this, "daily time sheet updated", async (sender) =>
            {
                ShowSuccess("Successfully updated daily time sheet.");
            });

            MessagingCenter.Subscribe<ProjectPopupView>(this, "new project added", async (sender) =>
            {
                if (fabBg.IsVisible)
                {
                    ToggleActionMenu(new object(), new EventArgs());
                }

                ShowSuccess("Successfully added project.");
            });

            // Picks lastLoadedProject from the column that matches the current orientation. Both
            // branches scroll the same projectsListContainerScrollable, and nothing scrolls if no
            // project has loaded.
            MessagingCenter.Subscribe<Views.Columns.ProjectsColumnView>(this, "scroll to new project", async (sender) =>
            {
                if (screenWidth > screenHeight)
                {
                    ProjectGridTemplateContainer g = landscapeProjectsColumnView.lastLoadedProject;

                    if (null != g)
                    {
                        // this gets run after the projects list finishes populating

                        // scroll to the last loaded project
                        projectsListContainerScrollable.ScrollToAsync(g, ScrollToPosition.Start, true);
                    }
                }

                else
                {
                    ProjectGridTemplateContainer g = portraitProjectsColumnView.lastLoadedProject;

                    if (null != g)
                    {
                        // this gets run after the projects list finishes populating

                        // scroll to the last loaded project
                        projectsListContainerScrollable.ScrollToAsync(g, ScrollToPosition.Start, true);
                    }
                }
            });

            // Because the type argument includes int, this handler runs only for "project updated"
            // sent from ProjectPopupView with an int argument.
            MessagingCenter.Subscribe<ProjectPopupView, int>(this, "project updated", (sender, projectId) =>
            {
                ShowSuccess("Successfully updated project.");
            });

            // Like "project updated", this reaches the handler only when ProjectPopupView sends
            // "started loading" with an int argument. A send without one does not match.
            MessagingCenter.Subscribe<ProjectPopupView, int>(this, "started loading", (sender, projectId) =>
            {
                projectsLoading = true;
                ToggleLoadingSpinner();
            });

            MessagingCenter.Subscribe<TimeSheetRecordPopupView>(this, "started loading", (sender) =>
            {
                timesheetsLoading = true;
                ToggleLoadingSpinner();
            });

            MessagingCenter.Subscribe<TimeSheetSummaryPopupView>(this, "started loading", (sender) =>
            {
                timesheetsLoading = true;
                ToggleLoadingSpinner();
            });

            MessagingCenter.Subscribe<ProjectsColumnView>(this, "started loading", (sender) =>
            {
                projectsLoading = true;
                ToggleLoadingSpinner();
            });

            MessagingCenter.Subscribe<TimeSheetsColumnView>(this, "started loading", (sender) =>
            {
                timesheetsLoading = true;
                ToggleLoadingSpinner();
            });

            MessagingCenter.Subscribe<ExpensesColumnView>(this, "started loading", (sender) =>
            {
                expensesLoading = true;
                ToggleLoadingSpinner();
            });

            MessagingCenter.Subscribe<TimeSheetRecordPopupView>(this, "close action button menu", (sender) =>
            {
                if (fabBg.IsVisible)
                {
                    ToggleActionMenu(new object(), new EventArgs());
                }
            });

            MessagingCenter.Subscribe<TimeSheetSummaryPopupView>(this, "close action button menu", (sender) =>
            {
                if (fabBg.IsVisible)
                {
                    ToggleActionMenu(new object(), new EventArgs());
                }
            });

            // Unlike the time sheet popups, this one also clears newItemBeingAdded and then
            // recomputes the spinner.
            MessagingCenter.Subscribe<ProjectPopupView>(this, "close action button menu", (sender) =>
            {
                if (fabBg.IsVisible)
                {
                    ToggleActionMenu(new object(), new EventArgs());
                }

                newItemBeingAdded = false;
                ToggleLoadingSpinner();
            });

            // Sets layoutBeingChanged, which keeps the spinner up until the flag is cleared again.
            MessagingCenter.Subscribe<LayoutsPopupView>(this, "layout loading", (sender) =>
            {
                ShowSuccess("Toggled");
                layoutBeingChanged = true;
                ToggleLoadingSpinner();
            });

            // The four "loaded" handlers hide the bottom pagination loader that the matching
            // LoadMore handler showed. Each then clears its own flag and recomputes the spinner.
            MessagingCenter.Subscribe<ExpensesColumnView>(this, "expenses loaded", (s) =>
            {
                expensePaginationLblLoader.IsVisible = false;
                expensePaginationBGLoader.IsVisible = false;

                expensesLoading = false;
                ToggleLoadingSpinner();
            });

            MessagingCenter.Subscribe<TimeSheetsColumnView>(this, "time sheets loaded", (s) =>
            {
                timesheetPaginationLblLoader.IsVisible = false;
                timesheetPaginationBGLoader.IsVisible = false;

                timesheetsLoading = false;
                ToggleLoadingSpinner();
            });

            MessagingCenter.Subscribe<NotificationsColumnView>(this, "notifications loaded", (s) =>
            {
                notificationPaginationLblLoader.IsVisible = false;
                notificationPaginationBGLoader.IsVisible = false;

                notificationsLoading = false;
                ToggleLoadingSpinner();
            });

            MessagingCenter.Subscribe<ProjectsColumnView>(this, "projects loaded", (s) =>
            {
                projectPaginationLblLoader.IsVisible = false;
                projectPaginationBGLoader.IsVisible = false;

                projectsLoading = false;
                ToggleLoadingSpinner();
            });

            // Changes the selected card to look unread right away, then reports the change and
            // updates the local model.
            MessagingCenter.Subscribe<NotificationsPopupView>(this, "mark unread", (s) =>
            {
                // only the dashboard on top opened the popup (pages it replaced stay in the navigation stack)
                if (Navigation.NavigationStack.LastOrDefault() != this)
                {
                    return;
                }

                // The casts assume the card's layout: a Grid as the container's first child, with
                // a BoxView as that grid's first child.
                Grid notificationCardGrid = (Grid)selectedNotification.Children[0];
                BoxView descriptionIndicator = (BoxView)notificationCardGrid.Children[0];

                // don't work on large notifications as they're rendering differently than a small one
                if (selectedNotification.Size == "small")
                {
                    // set font type to bold on notification
                    notificationCardGrid.GetChildren<Label>().First().FontAttributes = FontAttributes.Bold;
                }

                // change indicator to purple
                descriptionIndicator.BackgroundColor = Color.FromHex("#513E81");

                // call endpoint
                NotificationsService.SubmitAcknowledgement(selectedNotification.Notification, false, 2); // 2 stands for unread

                selectedNotification.Notification.IsAcknowledged = false;
            });


            MessagingCenter.Subscribe<ExpensePopupView>(this, "close action button menu", (s) =>
            {
                if (fabBg.IsVisible)
                {
                    ToggleActionMenu(new object(), new EventArgs());
                }

                newItemBeingAdded = false;
                ToggleLoadingSpinner();
            });

            // This sets expensesLoading itself rather than waiting for "started loading". The
            // spinner stays up until ExpensesColumnView sends "expenses loaded".
            MessagingCenter.Subscribe<ExpensePopupView>(this, "expense entry created", (s) =>
            {
                if (fabBg.IsVisible)
                {
                    ToggleActionMenu(new object(), new EventArgs());
                }

                newItemBeingAdded = false;
                expensesLoading = true;
                ToggleLoadingSpinner();
                ShowSuccess("Expense entry created.");

                // refresh expense types
                _viewModel.SelectedExpenseType = _viewModel.ExpenseTypeOptions.Where(x => x.Type == "open").First();
            });

            // Like creation, an update keeps the spinner up until "expenses loaded" arrives.
            MessagingCenter.Subscribe<ExpensePopupView>(this, "expense entry updated", (s) =>
            {
                ShowSuccess("Expense entry updated.");

                newItemBeingAdded = false;
                expensesLoading = true;
                ToggleLoadingSpinner();
            });

            MessagingCenter.Subscribe<TabletMainPageViewModel>(this, "toggle drawer", (s) =>
            {
                sidebar.ToggleDrawer();
            });

            // The button is hidden only when isOpen is false and a tab titled "checkInOutTab"
            // exists. For example, isOpen = true always shows it, and isOpen = false with no such
            // tab also shows it.
            MessagingCenter.Subscribe<TabletMainPageViewModel, bool>(this, "toggle floating btn", (s, isOpen) =>
            {
                if (!isOpen)
                {
                    if (tabView.Items.Where(x => x.Title == "checkInOutTab").Count() > 0)
                    {
                        floatingActionBtn.IsVisible = false;
                        return;
                    }
                }

                floatingActionBtn.IsVisible = true;
            });

            MessagingCenter.Subscribe<CheckInOutView, string>(this, "show error", (s, msg) =>
            {
                ShowError(msg);
            });

            // Sets the spinner directly from the check-in view's value, outside the per-column
            // flags.
            MessagingCenter.Subscribe<CheckInOutView, bool>(this, "loading", (s, isLoading) =>
            {
                loading.IsVisible = isLoading;
            });

            // The hub connection and its handlers exist only on Android. Other platforms get no
            // "SyncNotifications" reloads or sound.
            if (Device.RuntimePlatform == "Android")
            {
                Uri sx_hub = new Uri(Constants.GenerateSignalrUrl(SxAppConfig.ActiveUser.Environment));

                var hubConnectionBuilder = new HubConnectionBuilder();

                var connectionBuilder = hubConnectionBuilder.WithUrl(sx_hub).WithAutomaticReconnect();

                _hubConnection = connectionBuilder.Build();
                // WithAutomaticReconnect covers dropped connections. Closed fires once the
                // connection stops, and returning ConnectToHub's task starts a fresh connect.
                _hubConnection.Closed += (Exception e) => { return ConnectToHub(); };

                // ConnectToHub is not awaited. Handlers registered with On after this line still
                // receive any later messages.
                ConnectToHub();

                _hubConnection.On<string, string>("ReceiveMessage", (user, message) =>
                {
                });

                // Hub callbacks arrive off the UI thread, so the page work is marshalled with
                // BeginInvokeOnMainThread.
                _hubConnection.On<string>("SyncNotifications", (message) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // only the dashboard on top answers (pages it replaced keep their connection)
                        if (Navigation.NavigationStack.LastOrDefault() != this)
                        {
                            return;
                        }

                        // RefreshToken is async void and not awaited, so the two reload messages
                        // go out before the refresh finishes.
                        RefreshToken();
                        MessagingCenter.Send(this, "reload notifications list");
                        MessagingCenter.Send(this, "reload projects list");

                        PlayNotificationSound();
                    });
                });
            }

            // setting the tabs

            projectsTab = tabView.Items[0];
            // The tab fields depend on the XAML order: projects, time sheets, notifications,
            // expenses at indexes 0 to 3.
            timesheetsTab = tabView.Items[1];
            notiuficationsTab = tabView.Items[2];
            expensesTab = tabView.Items[3];
        }

        /// <summary>
        /// Awaits the refresh, then checks the token again. If it is still invalid, it pushes a
        /// LoginPage for the active user. Callers cannot await this method because it returns void.
        /// </summary>
        private async void RefreshToken()
        {
            await Authentication.RefreshToken();

            if (Authentication.IsActiveTokenValid() == false)
            {
                Navigation.PushAsync(new LoginPage(SxAppConfig.ActiveUser));
            }
        }

        /// <summary>
        /// RefreshToken starts without being awaited, so layout, volume, the sidebar and settings
        /// set up while the refresh runs. Every appearance rebuilds the sidebar and sends "get
        /// check in-out".
        /// </summary>
        protected override void OnAppearing()
        {
            RefreshToken();
            base.OnAppearing();
            this.SetLayout(); // for the layout to the last known choice of the user
            this.SetVolume();

            // for the sx logo on the side bar
            sidebarSxLogo.Source = ImageSource.FromResource("QuataTix.Assets.Images.sx_logo.png");

            this.RenderSidebarEnvironments();

            if (Authentication.IsUserAuthorized() == true)
            {
                // Authorized users get the subordinate tab and its border, both placed in grid
                // column 2.
                subordinateTabBorder.IsVisible = true;
                Grid.SetColumn(subordinateTabBorder, 2);

                subordinateTab.IsVisible = true;
                Grid.SetColumn(subordinateTab, 2);
            }

            LoadSettings();
            MessagingCenter.Send(this, "get check in-out");
        }

        /// <summary>
        /// remaining = ContentSize.Height - Height is the largest possible ScrollY. With 2000 of
        /// content in an 800 viewport, remaining is 1200, so loading starts at ScrollY ≥ 1180.
        /// Every scroll event in that band sends the message again.
        /// </summary>
        private void LoadMoreTimeSheets(object sender, ScrolledEventArgs e)
        {
            ScrollView s = sender as ScrollView;

            if (null == s)
            {
                return;
            }

            if ((s.ContentSize.Height - s.Height) > (e.ScrollY + 20d))
            {
                return;
            }

            timesheetPaginationBGLoader.IsVisible = true;
            timesheetPaginationLblLoader.IsVisible = true;

            MessagingCenter.Send(this, "load more time sheets");
        }

        private void LoadMoreProjects(object sender, ScrolledEventArgs e)
        {
            ScrollView s = sender as ScrollView;

            if (null == s)
            {
                return;
            }

            // With no margin, loading starts only when ScrollY reaches the full remaining distance
            // (1200 in the same example).
            if ((s.ContentSize.Height - s.Height) > e.ScrollY)
            {
                return;
            }

            projectPaginationBGLoader.IsVisible = true;
            projectPaginationLblLoader.IsVisible = true;

            MessagingCenter.Send(this, "load more projects");
        }

        private void LoadMoreNotifications(object sender, ScrolledEventArgs e)
        {
            ScrollView s = sender as ScrollView;

            if (null == s)
            {
                return;
            }

            // Uses a margin of 1, so with 2000 of content in an 800 viewport, loading starts at
            // ScrollY ≥ 1199.
            if ((s.ContentSize.Height - s.Height) > (e.ScrollY + 1d))
            {
                return;
            }

            notificationPaginationBGLoader.IsVisible = true;
            notificationPaginationLblLoader.IsVisible = true;

            MessagingCenter.Send(this, "load more notifications");
        }

        private void LoadMoreExpenses(object sender, ScrolledEventArgs e)
        {
            ScrollView s = sender as ScrollView;

            if (null == s)
            {
                return;
            }

            // Same margin of 1 as notifications. The loader shown here is hidden again by the
            // "expenses loaded" message.
            if ((s.ContentSize.Height - s.Height) > (e.ScrollY + 1d))
            {
                return;
            }

            expensePaginationBGLoader.IsVisible = true;
            expensePaginationLblLoader.IsVisible = true;

            MessagingCenter.Send(this, "load more expenses");
        }

        /// <summary>
        /// Darkens the tapped row, then pushes a LoginPage with no user argument, unlike
        /// RefreshToken, which passes the active user.
        /// </summary>
        public void LogOutClicked(object sender, MR.Gestures.TapEventArgs e)
        {
            // debug if it's really hard to see that the user tapped the button
            (sender as MR.Gestures.StackLayout).BackgroundColor = Color.FromHex("#494949");

            Navigation.PushAsync(new LoginPage());
        }
    }
}
