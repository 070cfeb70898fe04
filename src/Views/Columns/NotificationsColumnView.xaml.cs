/*
 * Shows a column of notifications fetched page by page through NotificationsColumnViewModel and
 * renders them under date headings: Today, Yesterday, Earlier this week, Last week and Older. One
 * shared request object holds the paging and filter state. Filter changes, date-range selection,
 * load-more, reload and pinch-resize each change that request, then pass the view model's task to
 * DisplayNotifications, which appends tiles to notificationList. The busy flag keeps load-more and
 * reload from starting while another load runs. The constructor starts the first load and
 * subscribes to the phone and tablet main pages' reload and load-more messages, and tile taps are
 * re-raised through NotificationTapped.
 */
using QuataTix.Models;
using QuataTix.ViewModels.Columns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuataTix.Assets.UIHelpers;
using System.ComponentModel;
using Syncfusion.SfCalendar.XForms;

namespace QuataTix.Views.Columns
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsColumnView : ContentView
    {
        /// <summary>
        /// Source of notification data; its GetNotifications task is awaited inside
        /// DisplayNotifications, and its NotificationFilter is kept in step with the active filter.
        /// </summary>
        private NotificationsColumnViewModel _viewModel;
        private bool onlyNew;
        /// <summary>
        /// Date bounds that SelectedRange writes and the parameterless NotificationFilterChanged
        /// copies into the request; they start as the widest possible range.
        /// </summary>
        private DateTime fromDate = DateTime.MinValue;
        private DateTime toDate = DateTime.MaxValue;
        /// <summary>
        /// "small" picks the compact tile template; any other value picks the regular one. It is
        /// also passed to each tile's setSize, and NotificationPinchResize sets it.
        /// </summary>
        public string notificationTileSize = "regular";

        /// <summary>
        /// Shared, mutable request state. Pagination.Page records the last page loaded, and
        /// DisplayNotifications reads it, so each caller must set Page before handing the task
        /// over.
        /// </summary>
        private NotificationPostRequestModel notificationsRequest;

        /// <summary>
        /// Set for the length of every load, but only LoadMoreNotifications and
        /// ReloadAllNotifications check it; a call that finds it set is dropped, not queued.
        /// </summary>
        private bool busy;

        private SelectionRange _selectrange;

        /// <summary>
        /// Defaults to "all" and runs the static NotificationFilterChanged on every change of
        /// value.
        /// </summary>
        public static readonly BindableProperty NotificationsFilterProperty =
        BindableProperty.Create("NotificationsFilter", typeof(string), typeof(NotificationsColumnView), "all", BindingMode.OneWay, propertyChanged: NotificationFilterChanged);

        public string NotificationsFilter
        {
            get { return (string)GetValue(NotificationsFilterProperty); }
            set { SetValue(NotificationsFilterProperty, value); }
        }

        public SelectionRange NotificationsRange
        {
            get;
            set;
        }

        public SelectionRange SelectedRange
        {
            get
            {
                return _selectrange;
            }

            // The assigned range must not be null, because its dates are read at once. Each
            // assignment triggers a fresh date-filtered load from page 1.
            set
            {
                _selectrange = value;
                fromDate = _selectrange.StartDate;
                toDate = _selectrange.EndDate;
                NotificationFilterChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handles every filter value except "date". That value returns early because date
        /// filtering is driven by SelectedRange instead. Other values reset paging to page 1 with
        /// 20 items, widen the date range to the full span, and set IsAcknowledged to 0 for "new"
        /// and to -1 for any other value.
        /// </summary>
        public static async void NotificationFilterChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((string)newValue == "date")
            {
                return;
            }
            var view = (NotificationsColumnView)bindable;
            view.busy = true;
            view._viewModel.NotificationFilter = (string)newValue;
            view.notificationsRequest.Pagination.Page = 1;
            view.notificationsRequest.Pagination.PageSize = 20;
            view.notificationsRequest.Filters.DateRangeTo = DateTime.MaxValue;
            view.notificationsRequest.Filters.DateRangeFrom = DateTime.MinValue;
            if ((string)newValue == "new")
            {
                view.notificationsRequest.Filters.IsAcknowledged = 0;
            }
            else
            {
                view.notificationsRequest.Filters.IsAcknowledged = -1;
            }
            // The old tiles are cleared first, and lazyLoad is false, so the new result starts
            // with its own headings.
            view.notificationList.Children.Clear();
            await view.DisplayNotifications(view._viewModel.GetNotifications(view.notificationsRequest), false);
            view.busy = false;
        }

        /// <summary>
        /// Date-range counterpart of the static handler. It uses the stored fromDate and toDate,
        /// allows any acknowledgement state and restarts at page 1.
        /// </summary>
        public async void NotificationFilterChanged()
        {
            busy = true;
            _viewModel.NotificationFilter = "date";
            notificationsRequest.Pagination.Page = 1;
            notificationsRequest.Pagination.PageSize = 20;
            notificationsRequest.Filters.DateRangeTo = toDate;
            notificationsRequest.Filters.DateRangeFrom = fromDate;
            notificationsRequest.Filters.IsAcknowledged = -1;
            notificationList.Children.Clear();
            await DisplayNotifications(_viewModel.GetNotifications(notificationsRequest), false);
            busy = false;
        }

        public async void LoadMoreNotifications()
        {
            if (busy)
            {
                return;
            }
            busy = true;
            // Page is advanced before the fetch. With lazyLoad true, the new tiles are appended
            // below the existing ones.
            notificationsRequest.Pagination.Page++;
            await DisplayNotifications(_viewModel.GetNotifications(notificationsRequest), true);
            busy = false;
        }

        /// <summary>
        /// Re-fetches everything loaded so far in one request, then restores the paging. Example:
        /// after three pages, Page is 3, so page 1 is requested with 60 items. Page then returns to
        /// 3 and the size to 20, so the next load-more asks for page 4.
        /// </summary>
        public async void ReloadAllNotifications()
        {
            if (busy)
            {
                return;
            }
            busy = true;
            int loadedPages = notificationsRequest.Pagination.Page;
            notificationsRequest.Pagination.Page = 1;
            notificationsRequest.Pagination.PageSize = loadedPages * 20;
            // Page is 1 during this call, so DisplayNotifications will show the empty-state label
            // if nothing comes back.
            notificationList.Children.Clear();
            await DisplayNotifications(_viewModel.GetNotifications(notificationsRequest), false);
            notificationsRequest.Pagination.Page = loadedPages;
            notificationsRequest.Pagination.PageSize = 20;
            busy = false;
        }

        public NotificationsColumnView()
        {
            // Must come first, because notificationList comes from the XAML and every load writes
            // to it.
            InitializeComponent();
            _viewModel = new NotificationsColumnViewModel();

            // The request and its Pagination and Filters objects must exist before any load or
            // handler runs, since each of them dereferences these objects.
            notificationsRequest = new NotificationPostRequestModel();
            notificationsRequest.Pagination = new PaginationModel()
            {
                Page = 1,
                PageSize = 20,
                IsAscending = false
            };
            notificationsRequest.Filters = new NotificationPostRequestFiltersModel();
            notificationsRequest.Filters.IsAcknowledged = -1;
            // Not awaited: the constructor returns while the first page is still loading, and busy
            // is not set for this load.
            DisplayNotifications(_viewModel.GetNotifications(notificationsRequest), false);

            // The phone and tablet main pages send the same message names, and both lead to the
            // same reload or load-more call.
            MessagingCenter.Subscribe<Views.Phone.PhoneMainPage>(this, "reload notifications list", async (sender) =>
            {
                ReloadAllNotifications();
            });
            MessagingCenter.Subscribe<Views.Tablet.TabletMainPage>(this, "reload notifications list", async (sender) =>
            {
                ReloadAllNotifications();
            });

            MessagingCenter.Subscribe<Views.Tablet.TabletMainPage>(this, "load more notifications", async (sender) =>
            {
                LoadMoreNotifications();
            });
            MessagingCenter.Subscribe<Views.Phone.PhoneMainPage>(this, "load more notifications", async (sender) =>
            {
                LoadMoreNotifications();
            });

        }

        /// <summary>
        /// Awaits the fetched list and appends tiles to notificationList; it never removes existing
        /// tiles except when replacing them with the empty label. When lazyLoad is true, the tiles
        /// continue a list that is already shown.
        /// </summary>
        private async Task DisplayNotifications(Task<List<NotificationModel>> notificationsTask, bool lazyLoad)
        {
            var notifications = await notificationsTask;

            // Layout is only set on the first page: a null or empty result is centred with a
            // message, and a non-empty one fills the column.
            if (notificationsRequest.Pagination.Page == 1)
            {
                if (notifications == null || notifications.Count == 0)
                {
                    Label noNotifs = new Label()
                    {
                        Text = "No notifications to display.",
                        TextColor = Color.Black,
                        FontSize = 20,
                        VerticalOptions = LayoutOptions.Center
                    };
                    notificationList.HorizontalOptions = LayoutOptions.Center;
                    notificationList.VerticalOptions = LayoutOptions.Center;
                    notificationList.Children.Clear();
                    notificationList.Children.Add(noNotifs);
                }
                else
                {
                    notificationList.HorizontalOptions = LayoutOptions.Fill;
                    notificationList.VerticalOptions = LayoutOptions.Fill;
                }
            }

            // A null result is treated as an empty list from here on, so only the "notifications
            // loaded" message follows.
            notifications = notifications ?? new List<NotificationModel>();

            var today = DateTime.Today;
            var todayNotifs = notifications.Where(x => x.CreatedAt.Date.Equals(today));
            var yesterdayNotifs = notifications.Where(x => x.CreatedAt.Date.Equals(today.AddDays(-1)));
            // DayOfWeek counts Sunday as 0, so this is the most recent Sunday. Example: if today
            // is Wednesday the 17th, Sunday is the 14th, this week covers the 14th–15th, last week
            // the 7th–13th, and Older is the 6th and before.
            var firstDayOfWeek = today.AddDays(-(int)today.DayOfWeek);
            var thisWeekNotifs = notifications.Where(x => (x.CreatedAt.Date >= firstDayOfWeek) && (x.CreatedAt.Date <= today.AddDays(-2)));
            // The cap at two days ago keeps yesterday out of Last week when today is Sunday: on
            // Sunday the 14th, the 13th goes to Yesterday and Last week ends at the 12th. Dates
            // later than today match no group and are not shown.
            var prevWeekNotifs = notifications.Where(x => (x.CreatedAt.Date >= firstDayOfWeek.AddDays(-7)) && (x.CreatedAt.Date <= firstDayOfWeek.AddDays(-1)) && (x.CreatedAt.Date <= today.AddDays(-2)));
            var olderNotifs = notifications.Where(x => x.CreatedAt.Date <= firstDayOfWeek.AddDays(-8));

            int today_count = todayNotifs.Count();
            int yesterday_count = yesterdayNotifs.Count();
            int thisWeek_count = thisWeekNotifs.Count();
            int prevWeek_count = prevWeekNotifs.Count();
            int older_count = olderNotifs.Count();

            // Headings come from these counts. On a lazy load, a group gets no heading when every
            // earlier group on the new page is empty, so the page's first non-empty group
            // continues the heading already shown above it.
            if (today_count != 0)
            {
                if (!lazyLoad)
                {
                    var filterGridTemplate = new NotificationFilterGridTemplate("Today");
                    notificationList.Children.Add(filterGridTemplate.GridTemplate);
                }
                foreach (NotificationModel nm in todayNotifs)
                {
                    // Each tile is a container wrapping the template picked by
                    // notificationTileSize. Its Tapped event is forwarded through
                    // OnNotificationTapped.
                    var nmTemplate = new NotificationGridTemplateContainer(nm);
                    if (notificationTileSize == "small")
                    {
                        var gridTemplate = new NotificationGridTemplateSmall(nm);
                        nmTemplate.Children.Add(gridTemplate.GridTemplate);
                    }
                    else
                    {
                        var gridTemplate = new NotificationGridTemplate(nm);
                        nmTemplate.Children.Add(gridTemplate.GridTemplate);
                    }
                    nmTemplate.setSize(notificationTileSize);
                    notificationList.Children.Add(nmTemplate);
                    nmTemplate.Tapped += (s, e) => { OnNotificationTapped(s, e); };
                }
            }

            if (yesterday_count != 0)
            {
                if (!lazyLoad || today_count != 0)
                {
                    var filterGridTemplate = new NotificationFilterGridTemplate("Yesterday");
                    notificationList.Children.Add(filterGridTemplate.GridTemplate);
                }
                foreach (NotificationModel nm in yesterdayNotifs)
                {
                    var nmTemplate = new NotificationGridTemplateContainer(nm);
                    if (notificationTileSize == "small")
                    {
                        var gridTemplate = new NotificationGridTemplateSmall(nm);
                        nmTemplate.Children.Add(gridTemplate.GridTemplate);
                    }
                    else
                    {
                        var gridTemplate = new NotificationGridTemplate(nm);
                        nmTemplate.Children.Add(gridTemplate.GridTemplate);
                    }
                    nmTemplate.setSize(notificationTileSize);
                    notificationList.Children.Add(nmTemplate);
                    nmTemplate.Tapped += (s, e) => { OnNotificationTapped(s, e); };
                }
            }

            if (thisWeek_count != 0)
            {
                if (!lazyLoad || (today_count + yesterday_count) != 0)
                {
                    var filterGridTemplate = new NotificationFilterGridTemplate("Earlier this week");
                    notificationList.Children.Add(filterGridTemplate.GridTemplate);
                }
                foreach (NotificationModel nm in thisWeekNotifs)
                {
                    var nmTemplate = new NotificationGridTemplateContainer(nm);
                    if (notificationTileSize == "small")
                    {
                        var gridTemplate = new NotificationGridTemplateSmall(nm);
                        nmTemplate.Children.Add(gridTemplate.GridTemplate);
                    }
                    else
                    {
                        var gridTemplate = new NotificationGridTemplate(nm);
                        nmTemplate.Children.Add(gridTemplate.GridTemplate);
                    }
                    nmTemplate.setSize(notificationTileSize);
                    notificationList.Children.Add(nmTemplate);
                    nmTemplate.Tapped += (s, e) => { OnNotificationTapped(s, e); };
                }
            }

            if (prevWeek_count != 0)
            {
                if (!lazyLoad || (today_count + yesterday_count + thisWeek_count) != 0)
                {
                    var filterGridTemplate = new NotificationFilterGridTemplate("Last week");
                    notificationList.Children.Add(filterGridTemplate.GridTemplate);
                }
                foreach (NotificationModel nm in prevWeekNotifs)
                {
                    var nmTemplate = new NotificationGridTemplateContainer(nm);
                    if (notificationTileSize == "small")
                    {
                        var gridTemplate = new NotificationGridTemplateSmall(nm);
                        nmTemplate.Children.Add(gridTemplate.GridTemplate);
                    }
                    else
                    {
                        var gridTemplate = new NotificationGridTemplate(nm);
                        nmTemplate.Children.Add(gridTemplate.GridTemplate);
                    }
                    nmTemplate.setSize(notificationTileSize);
                    notificationList.Children.Add(nmTemplate);
                    nmTemplate.Tapped += (s, e) => { OnNotificationTapped(s, e); };
                }
            }

            if (older_count != 0)
            {
                if (!lazyLoad || (today_count + yesterday_count + thisWeek_count + prevWeek_count) != 0)
                {
                    var filterGridTemplate = new NotificationFilterGridTemplate("Older");
                    notificationList.Children.Add(filterGridTemplate.GridTemplate);
                }
                foreach (NotificationModel nm in olderNotifs)
                {
                    var nmTemplate = new NotificationGridTemplateContainer(nm);
                    if (notificationTileSize == "small")
                    {
                        var gridTemplate = new NotificationGridTemplateSmall(nm);
                        nmTemplate.Children.Add(gridTemplate.GridTemplate);
                    }
                    else
                    {
                        var gridTemplate = new NotificationGridTemplate(nm);
                        nmTemplate.Children.Add(gridTemplate.GridTemplate);
                    }
                    nmTemplate.setSize(notificationTileSize);
                    notificationList.Children.Add(nmTemplate);
                    nmTemplate.Tapped += (s, e) => { OnNotificationTapped(s, e); };
                }
            }

            // Sent after every call, including when nothing was fetched.
            MessagingCenter.Send(this, "notifications loaded");
        }

        /// <summary>
        /// Raised with the tapped tile container as sender.
        /// </summary>
        public event NotificationTappedEventHandler NotificationTapped;
        public delegate void NotificationTappedEventHandler(object sender, MR.Gestures.TapEventArgs e);

        private void OnNotificationTapped(object s, MR.Gestures.TapEventArgs e)
        {
            if (NotificationTapped != null) NotificationTapped(s, e);
        }

        /// <summary>
        /// A pinch that shrinks (TotalScale below 1) switches to small tiles; any other pinch
        /// switches to regular tiles. The reload then redraws all loaded pages at the new size, but
        /// it is skipped if busy is set, even though the size has already changed.
        /// </summary>
        private void NotificationPinchResize(object sender, MR.Gestures.PinchEventArgs e)
        {
            if (e.TotalScale < 1)
            { notificationTileSize = "small"; }
            else
            { notificationTileSize = "regular"; }
            ReloadAllNotifications();
        }
    }
}
