/*
 * Handles touch and button events for the tablet dashboard page. Buttons and tile taps open popup
 * editors, recolouring the tile or button while the push runs and wrapping it in paired
 * ToggleLoadingSpinner calls. Size changes drive ChangeDashboardLayout, which picks the portrait
 * or landscape layout and moves the floating create buttons and labels. The cached size also
 * decides which column views the drag and tile-sizing code consult. A project tile can be dragged
 * onto the timesheet list: long press shows a placeholder and locks scrolling, pan moves it, and
 * the drop maps the finger to a timesheet date and opens a record popup for that project and date.
 */
using Gestures = MR.Gestures;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuataTix.Assets.UIHelpers;
using QuataTix.Helpers;
using QuataTix.Models;
using Syncfusion.SfNavigationDrawer.XForms;
using System;
using System.Linq;
using System.Collections.Generic;
using Syncfusion.XForms.ComboBox;
using Syncfusion.SfCalendar.XForms;
using System.Threading.Tasks;
using Xamanimation;
using Xamanimation.Helpers;
using Xamarin.Forms;
using Plugin.SimpleAudioPlayer;
using SQLite;
using Xamarin.Forms.Xaml;
using System.Globalization;

namespace QuataTix.Views.Tablet
{
    public partial class TabletMainPage : ContentPage
    {
        /// <summary>
        /// Last size passed to OnSizeAllocated; it stops repeated relayouts and tells the drag code
        /// which orientation is showing (width greater than height means landscape).
        /// </summary>
        private double screenWidth, screenHeight;
        /// <summary>
        /// dragInitiated is set by a project long press and gates ProjectDragging; isDragging is
        /// set once a pan moves the placeholder and stops ProjectLongPressed from undoing the drag;
        /// newItemBeingAdded is true while a popup is being pushed.
        /// </summary>
        private bool dragInitiated, isDragging, newItemBeingAdded;
        /// <summary>
        /// Expense report chosen by the last long press in open mode; held for the submit action
        /// that the long press reveals.
        /// </summary>
        private ExpenseReportModel _longPressedExpense;

        [Obsolete]
        public async void EditLayoutTapped(object sender, Gestures.TapEventArgs e)
        {
            (sender as Gestures.StackLayout).BackgroundColor = Color.FromHex("#494949");
            var backgroundTappedButton = (Gestures.StackLayout)sender;
            // Toggling closes the drawer that holds this button, assuming it is open when the
            // button is tapped.
            sidebar.ToggleDrawer();
            // Not awaited, so the two-second delay below starts at once and the highlight clears
            // after a fixed time, whatever the popup does.
            PopupNavigation.PushAsync(new LayoutsPopupView());
            await Task.Delay(2000);
            backgroundTappedButton.BackgroundColor = Color.Transparent;
        }

        // TimeSheet Block Button Events
        [Obsolete]
        async void createTimeSheetBtn_Clicked(object sender, EventArgs e)
        {
            ToggleLoadingSpinner();
            createNewTimeSheetBtn.BackgroundColor = Color.FromHex("#153E1F");
            List<TimeSheetListModel> timeSheet = await Services.TimeSheetsService.Read(new Models.Helpers.ReadModel
            {
                Filters = new List<Models.Helpers.FilterModel>
                {
                    new Models.Helpers.FilterModel
                    {
                        Name = "today",
                        Values = new string[] { "true" }
                    }
                }
            });
            // Only the first record matching the "today" filter is shown; a null or empty result
            // opens a blank summary popup instead.
            if (timeSheet != null && timeSheet.Count() > 0)
            {
                var timeSheetRecord = timeSheet[0];

                // Check-in and check-out data is keyed by the record's date and fetched before the
                // popup opens, so the popup gets it through its constructor.
                var checkInOut = await Services.TimeSheetsService.GetCheckInOut(timeSheetRecord.Date);

                // isTypeOpen is true only when the selected timesheet type is exactly "open".
                await PopupNavigation.PushAsync(new TimeSheetSummaryPopupView(timesheet: timeSheetRecord, isTypeOpen: _viewModel.SelectedTimeSheetType.Type == "open" ? true : false, checkInOut: checkInOut));
            }
            else
            {
                await PopupNavigation.PushAsync(new TimeSheetSummaryPopupView());
            }
            // The button goes back to its resting colour once the push completes; PushAsync
            // finishes when the popup is on screen, not when it closes.
            createNewTimeSheetBtn.BackgroundColor = Color.FromHex("#226C35");
            loading.IsVisible = false;
            ToggleLoadingSpinner();
        }

        [Obsolete]
        async void createTimeSheetRecordBtn_Clicked(object sender, EventArgs e)
        {
            // The flag and spinner calls come in pairs around the popup push, so each handler ends
            // them in the state it found them.
            newItemBeingAdded = true;
            ToggleLoadingSpinner();

            createNewTimeSheetRecordBtn.BackgroundColor = Color.FromHex("#20933E");
            await PopupNavigation.PushAsync(new TimeSheetRecordPopupView());
            createNewTimeSheetRecordBtn.BackgroundColor = Color.FromHex("#2BC653");

            newItemBeingAdded = false;
            ToggleLoadingSpinner();
        }

        // Project Block Button Events
        [Obsolete]
        async void createNewProjectBtn_Clicked(object sender, EventArgs e)
        {
            newItemBeingAdded = true;
            ToggleLoadingSpinner();

            createNewProjectBtn.BackgroundColor = Color.FromHex("#900000");
            await PopupNavigation.PushAsync(new ProjectPopupView());
            createNewProjectBtn.BackgroundColor = Color.FromHex("#DE0000");

            newItemBeingAdded = false;
            ToggleLoadingSpinner();
        }

        //Expenses Block Button Events
        [Obsolete]
        async void createNewExpenseBtn_Clicked(object sender, EventArgs e)
        {
            newItemBeingAdded = true;
            ToggleLoadingSpinner();

            createNewExpenseBtn.BackgroundColor = Color.FromHex("#4578CF");
            await PopupNavigation.PushAsync(new ExpensePopupView());
            // Both colour assignments use the same value, so this button shows no pressed state.
            createNewExpenseBtn.BackgroundColor = Color.FromHex("#4578CF");

            newItemBeingAdded = false;
            ToggleLoadingSpinner();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Layout work runs only when the size really changes; for example a rotation from
            // 800x1280 to 1280x800 relays out once, while repeated calls at 1280x800 do nothing.
            if(screenWidth!=width || screenHeight != height)
            {
                screenWidth = width;
                screenHeight = height;
                ChangeDashboardLayout();
            }
        }

        /// <summary>
        /// Puts the same eight create buttons and labels in place for either orientation and
        /// switches between the two dashboard layouts.
        /// </summary>
        private void ChangeDashboardLayout()
        {
            // Portrait only when height is strictly greater than width; a square size takes the
            // landscape branch.
            if (screenHeight > screenWidth)
            {
                AbsoluteLayout.SetLayoutBounds(createNewProjectBtn, new Rectangle(0.956, 0.96, 50, 50));
                AbsoluteLayout.SetLayoutBounds(createNewTimeSheetBtn, new Rectangle(0.956, 0.96, 50, 50));
                AbsoluteLayout.SetLayoutBounds(createNewTimeSheetRecordBtn, new Rectangle(0.956, 0.96, 50, 50));
                AbsoluteLayout.SetLayoutBounds(createNewExpenseBtn, new Rectangle(0.956, 0.96, 50, 50));

                AbsoluteLayout.SetLayoutBounds(createNewProjectLbl, new Rectangle(0.87, 0.96, 90, 50));
                AbsoluteLayout.SetLayoutBounds(createNewTimeSheetLbl, new Rectangle(0.865, 0.96, 180, 50));
                AbsoluteLayout.SetLayoutBounds(createNewTimeSheetRecordLbl, new Rectangle(0.857, 0.96, 180, 50));
                AbsoluteLayout.SetLayoutBounds(createNewExpenseLbl, new Rectangle(0.898, 0.96, 180, 50));

                landscapeLayout.IsVisible = false;
                portraitLayout.IsVisible = true;
                // In portrait the floating action button is hidden on the first tab (index 0) and
                // shown on every other tab.
                floatingActionBtn.IsVisible = tabView.SelectedIndex != 0;
            }
            else
            {
                AbsoluteLayout.SetLayoutBounds(createNewProjectBtn, new Rectangle(0.962, 0.96, 50, 50));
                AbsoluteLayout.SetLayoutBounds(createNewTimeSheetRecordBtn, new Rectangle(0.962, 0.96, 50, 50));
                AbsoluteLayout.SetLayoutBounds(createNewTimeSheetBtn, new Rectangle(0.962, 0.96, 50, 50));

                AbsoluteLayout.SetLayoutBounds(createNewProjectLbl, new Rectangle(0.91, 0.96, 90, 50));
                AbsoluteLayout.SetLayoutBounds(createNewTimeSheetRecordLbl, new Rectangle(0.904, 0.96, 180, 50));
                AbsoluteLayout.SetLayoutBounds(createNewTimeSheetLbl, new Rectangle(0.912, 0.96, 180, 50));
                AbsoluteLayout.SetLayoutBounds(createNewExpenseBtn, new Rectangle(0.962, 0.96, 50, 50));
                AbsoluteLayout.SetLayoutBounds(createNewExpenseLbl, new Rectangle(0.939, 0.96, 180, 50));

                landscapeLayout.IsVisible = true;
                portraitLayout.IsVisible = false;
                floatingActionBtn.IsVisible = true;
            }
        }

        #region On Tapped Events
        [Obsolete]
        private async void TimeSheetRecordTapped(object sender, Gestures.TapEventArgs e)
        {
            newItemBeingAdded = true;
            ToggleLoadingSpinner();
            // The tap sender must be a TimeSheetRecordGridTemplateContainer; any other sender
            // makes record null and the next line throws.
            var record = (sender as Assets.UIHelpers.TimeSheetRecordGridTemplateContainer);
            record.BackgroundColor = Color.FromHex("A3CBAE");
            await PopupNavigation.PushAsync(new TimeSheetRecordPopupView(record.TimeSheetRecord, record.Date, isTypeOpen: _viewModel.SelectedTimeSheetType.Type == "open" ? true : false));
            // The tile colour comes back from the shared resource key, so the resource must exist
            // in Application.Current.Resources.
            record.BackgroundColor = (Color)Application.Current.Resources["timeSheetRecordTileColor"];

            newItemBeingAdded = false;
            ToggleLoadingSpinner();
        }

        [Obsolete]
        private async void ProjectTapped(object sender, Gestures.TapEventArgs e)
        {
            PlayNotificationSound();
            newItemBeingAdded = true;
            ToggleLoadingSpinner();

            ProjectGridTemplateContainer container = (sender as ProjectGridTemplateContainer);
            
            // The in-memory project is marked acknowledged before the popup opens, alongside the
            // local record written below.
            container.Project.IsAcknowledged = true;
            
            // storeDateTimeAsTicks makes AcknowledgedOn persist as ticks, which keeps it
            // consistent with other connections opened the same way.
            using (SQLiteConnection con = new SQLiteConnection(SxAppConfig.DatabaseLocation, storeDateTimeAsTicks: true))
            {
                // CreateTable in sqlite-net creates the table only when missing, so the lookup
                // below works on a fresh database.
                con.CreateTable<ProjectAcknowledgementModel>();
                // Upsert keyed by ProjectId: the first tap inserts a row and later taps only
                // refresh AcknowledgedOn, so each project keeps one row.
                ProjectAcknowledgementModel project = con.Table<ProjectAcknowledgementModel>().Where(x => x.ProjectId == container.Project.ProjectId).FirstOrDefault();
                if (project == null)
                {
                    project = new ProjectAcknowledgementModel()
                    {
                        ProjectId = container.Project.ProjectId,
                        AcknowledgedOn = DateTime.Now
                    };
                    con.Insert(project);
                }
                else
                {
                    project.AcknowledgedOn = DateTime.Now;
                    con.Update(project);
                }
                con.Close();
            }
            // The tile's first child is expected to be the Grid that carries its colour; the
            // highlight is reset to the project's PriorityColor after the push.
            var grid = container.Children[0] as Grid;
            grid.BackgroundColor = Color.FromHex("939393");

            await PopupNavigation.PushAsync(new ProjectPopupView(container.Project));
            grid.BackgroundColor = Color.FromHex(container.Project.PriorityColor);

            newItemBeingAdded = false;
            ToggleLoadingSpinner();
        }

        [Obsolete]
        private async void TimeSheetSummaryTapped(object sender, Gestures.TapEventArgs e)
        {
            newItemBeingAdded = true;
            ToggleLoadingSpinner();
            // Check-in and check-out data is loaded for the tapped summary's date before the tile
            // is highlighted and the popup is pushed.
            var checkInOut = await Services.TimeSheetsService.GetCheckInOut((sender as TimeSheetSummaryGridTemplateContainer).TimeSheet.Date);

            var summary = (sender as TimeSheetSummaryGridTemplateContainer);
            summary.BackgroundColor = Color.FromHex("#1A3921");

            await PopupNavigation.PushAsync(new TimeSheetSummaryPopupView(
                timesheet: summary.TimeSheet,
                isTypeOpen: _viewModel.SelectedTimeSheetType.Type == "open" ? true : false,
                checkInOut: checkInOut
            ));
            summary.BackgroundColor = (Color)Application.Current.Resources["timeSheetTileColor"];

            newItemBeingAdded = false;
            ToggleLoadingSpinner();
        }

        /// <summary>
        /// Two tap zones: a touch within 25 units of the tile's left edge toggles the read state in
        /// place, and any other touch marks it read and opens the notification.
        /// </summary>
        async void NotificationTapped(object sender, Gestures.TapEventArgs e)
        {
            var container = (sender as NotificationGridTemplateContainer);
            var notification = container.Notification;
            var grid = (Grid)container.Children[0];
            // The first child of the tile grid is the coloured flag strip; its colour is what
            // marks a notification as read or unread.
            var acknowledgementFlag = (BoxView)grid.Children[0];
            // The model starts out acknowledged; the unread branch below sets it back to false
            // after reporting.
            notification.IsAcknowledged = true;

            if (e.Touches[0].X < 25)
            {
                // ToHex returns an #AARRGGBB string, so this matches the opaque #b0a2d2 set by the
                // read branches; a match means the notification is currently read and the tap
                // marks it unread.
                if (acknowledgementFlag.BackgroundColor.ToHex().ToLower() == "#ffb0a2d2")
                {
                    // Small tiles carry one title label; larger tiles also have a label inside
                    // their first StackLayout, and both are bolded to show unread.
                    if (container.Size == "small")
                    {
                        VisualTreeHelper.GetChildren<Label>(grid).First().FontAttributes = FontAttributes.Bold;
                    }
                    else
                    {
                        VisualTreeHelper.GetChildren<Label>(grid).First().FontAttributes = FontAttributes.Bold;
                        VisualTreeHelper.GetChildren<Label>(VisualTreeHelper.GetChildren<StackLayout>(grid).First()).First().FontAttributes = FontAttributes.Bold;
                    }

                    acknowledgementFlag.BackgroundColor = Color.FromHex("#513E81");

                    // The boolean passed to SubmitAcknowledgement is the new read state (false
                    // here, true in the other branches); the call is not awaited.
                    Services.NotificationsService.SubmitAcknowledgement(notification, false, 2);
                    container.Notification.IsAcknowledged = false;
                }
                else
                {
                    if (container.Size == "small")
                    {
                        VisualTreeHelper.GetChildren<Label>(grid).First().FontAttributes = FontAttributes.None;
                    }

                    acknowledgementFlag.BackgroundColor = Color.FromHex("#b0a2d2");

                    Services.NotificationsService.SubmitAcknowledgement(notification, true, 2);
                    container.Notification.IsAcknowledged = true;
                }
            }
            else
            {
                newItemBeingAdded = true;
                ToggleLoadingSpinner();
                
                if (container.Size == "small")
                {
                    VisualTreeHelper.GetChildren<Label>(grid).First().FontAttributes = FontAttributes.None;
                }
                else
                {
                    VisualTreeHelper.GetChildren<Label>(grid).First().FontAttributes = FontAttributes.None;
                    VisualTreeHelper.GetChildren<Label>(VisualTreeHelper.GetChildren<StackLayout>(grid).First()).First().FontAttributes = FontAttributes.None;
                }

                acknowledgementFlag.BackgroundColor = Color.FromHex("#b0a2d2");

                Services.NotificationsService.SubmitAcknowledgement(notification, true, 2);
                // The tapped container is kept in selectedNotification before the popup opens, so
                // code elsewhere can reach the tile the popup was opened from.
                selectedNotification = container;
                await PopupNavigation.PushAsync(new NotificationsPopupView(notification));

                newItemBeingAdded = false;
                ToggleLoadingSpinner();
            }
        }
        #endregion

        #region Notifications Calendar Date Filtering
        void GetDateRange(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // Only the "Date" option opens the calendar; other choices leave it hidden.
            if((sender as SfComboBox).SelectedValue as string == "Date")
            {
                // The move is not awaited, so the calendar becomes visible at once and slides over
                // 250 ms to 5 units right of the title container and 70 down.
                notifcalendar.TranslateTo(notificationsTitleContainer.X + 5, 70, 250);
                notifcalendar.IsVisible = true;
            }
        }

        void NotificationCalendarChanged(object sender, Syncfusion.SfCalendar.XForms.SelectionChangedEventArgs e)
        {

            var cal = sender as SfCalendar;
            // The calendar's range is copied to the notifications column view and the calendar
            // hides, so each date pick applies one filter.
            notificationsColumnView.SelectedRange = (Syncfusion.SfCalendar.XForms.SelectionRange)cal.SelectedRange;

            notifcalendar.IsVisible = false;
        }
        #endregion

        #region Expense Entry Block Events
        [Obsolete]
        async void ExpenseEntryTapped(object sender, Gestures.TapEventArgs e)
        {
            newItemBeingAdded = true;
            ToggleLoadingSpinner();
            var container = (sender as ExpenseEntryGridTemplateContainer);
            var expenseEntry = container.ExpenseEntry;

            // The second argument to PushAsync turns on the popup's animation; isTypeOpen follows
            // the selected expense type, not the timesheet type.
            await PopupNavigation.PushAsync(new ExpensePopupView(expenseEntry, isTypeOpen: _viewModel.SelectedExpenseType.Type == "open" ? true : false), true);
            newItemBeingAdded = false;
            ToggleLoadingSpinner();
        }

        async void ExpenseReportLongPressing(object sender, Gestures.LongPressEventArgs e)
        {
            // The submit mode is offered only while open expenses are listed; in any other mode a
            // long press does nothing.
            if (_viewModel.SelectedExpenseType.Type == "open")
            {
                var container = (sender as ExpenseReportGridTemplateContainer);
                _longPressedExpense = container.ExpenseReport;
                // The title joins a fixed prefix with the report id, for example ReportId 42 gives
                // "Expense Report: ER-42".
                expensesActionTitle.Text = "Expense Report: ER-" + _longPressedExpense.ReportId.ToString();

                // submit button is enabled
                fabBg.IsVisible = true;
                expensesActionTitle.IsVisible = true;
                floatingActionBtn.IsVisible = false;

                submitExpenseBtn.IsVisible = true;
                submitExpensesLbl.IsVisible = true;

            }
        }
        #endregion

        #region TimeSheet Record Sorting

        public void ProjectLongPressing(object sender, Gestures.LongPressEventArgs e)
        {
            var container = sender as ProjectGridTemplateContainer;
            // Raising the placeholder puts it above its siblings so it shows over both columns
            // while dragged.
            mainGrid.RaiseChild(tempDragGridContainer);

            // Scrolling is locked and input passed through so pan events move the placeholder
            // instead of scrolling the list; ProjectDropped and ProjectLongPressed restore both.
            projectsListContainerScrollable.Orientation = ScrollOrientation.Neither;
            projectsListContainerScrollable.InputTransparent = true;

            dragInitiated = true;
            tempDragGridContainer.IsVisible = true;
            // Placeholder height follows the tile size of the column view for the current
            // orientation: 42 for small tiles, 108 otherwise.
            if((screenWidth>screenHeight && landscapeProjectsColumnView.projectTileSize == "small") || (screenWidth < screenHeight && portraitProjectsColumnView.projectTileSize == "small"))
            {
                tempDragBox.HeightRequest = 42;
            }
            else
            {
                tempDragBox.HeightRequest = 108;
            }


            // The placeholder jumps at once (0 ms) onto the pressed tile, moved up by the scroll
            // offset; a tile at Y 300 in a list scrolled 120 lands at Y 180.
            tempDragGridContainer.TranslateTo(container.X, container.Y - projectsListContainerScrollable.ScrollY, 0);
            e.Handled = true;
        }

        public void ProjectDragging(object sender, Gestures.PanEventArgs e)
        {
            if (dragInitiated)
            {
                isDragging = true;

                // Each pan event adds its movement delta, so the placeholder follows the finger
                // from where the long press put it.
                tempDragGridContainer.TranslationX += e.DeltaDistance.X;
                tempDragGridContainer.TranslationY += e.DeltaDistance.Y;
            }
            e.Handled = true;
        }


        public async void ProjectDropped(object sender, Gestures.PanEventArgs e)
        {
            try
            {
                var container = (sender as ProjectGridTemplateContainer);
                isDragging = false;

                // The touch is given relative to the tile, so the tile's Y is added and the list
                // scroll taken away; a touch at Y 20 on a tile at Y 300 with scroll 120 gives Y
                // 200 in the visible area.
                Point dropLocation = new Point(e.Touches[0].X, e.Touches[0].Y + container.Y - projectsListContainerScrollable.ScrollY);
                DateTime? targetDate;
                
                if(screenWidth>screenHeight)
                {
                    // The timesheet list's own scroll offset is added back before the date lookup;
                    // with that list scrolled 50, the Y 200 above is looked up at 250.
                    targetDate = landscapeTimeSheetsColumnView.GetTargetTimeSheetDate(new Point(0, dropLocation.Y + timeSheetsListContainerScrollable.ScrollY));
                }
                else
                {
                    targetDate = portraitTimeSheetsColumnView.GetTargetTimeSheetDate(new Point(0, dropLocation.Y + timeSheetsListContainerScrollable.ScrollY));
                }

                // The popup opens only when the drop point, moved by the projects list container's
                // position, falls inside the timesheet list bounds; drops elsewhere just end the
                // drag.
                if (timeSheetsListContainer.Bounds.Contains(new Point(dropLocation.X + landscapeProjectsListContainer.X, dropLocation.Y + landscapeProjectsListContainer.Y)))
                {
                    loading.IsVisible = true;
                    await PopupNavigation.PushAsync(new TimeSheetRecordPopupView(container.Project, targetDate));

                    loading.IsVisible = false;
                }

                // These reset steps undo ProjectLongPressing: hide the placeholder, let the list
                // scroll and take input again, and clear the drag flag.
                tempDragGridContainer.IsVisible = false;
                projectsListContainerScrollable.Orientation = ScrollOrientation.Vertical;
                projectsListContainerScrollable.InputTransparent = false;
                dragInitiated = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
        }

        public async void ProjectLongPressed(object sender, Gestures.LongPressEventArgs e)
        {
            // When the press ends without any pan, no drop will follow, so scrolling is restored
            // and the placeholder hidden here.
            if (!isDragging)
            {
                projectsListContainerScrollable.Orientation = ScrollOrientation.Vertical;
                projectsListContainerScrollable.InputTransparent = false;
                tempDragGridContainer.IsVisible = false;
            }
        }

        #endregion

        private void BackgroundTapped(object sender, Gestures.TapEventArgs e)
        {
            // Timesheet submit mode is checked before expense submit mode; a tap dismisses only
            // one of them, and with neither showing it toggles the action menu.
            if (timeSheetSummaryActionTitle.IsVisible)
            {
                fabBg.IsVisible = false;
                floatingActionBtn.IsVisible = true;
                timeSheetSummaryActionTitle.IsVisible = false;
                submitTimeSheetsBtn.IsVisible = false;
                submitTimeSheetsLbl.IsVisible = false;
            }
            else
            if (expensesActionTitle.IsVisible)
            {
                fabBg.IsVisible = false;
                floatingActionBtn.IsVisible = true;
                expensesActionTitle.IsVisible = false;
                submitExpenseBtn.IsVisible = false;
                submitExpensesLbl.IsVisible = false;
            }
            else
            {
                ToggleActionMenu(sender, new EventArgs());
            }
        }
    }
}
