/*
 * Handles the tablet main page's floating action menu, sound settings, section layout and tabs,
 * success and error banners, approval submissions and hub registration. Volume and mute live in
 * soundVolume and soundMuted. SetVolume loads them from the single AppSettingsModel row into the
 * slider, and the slider's change handler writes them back and plays a preview sound. SetLayout
 * makes sure a settings row and a LayoutModel row exist, then places each section's containers in
 * grid columns and rebuilds the tab view from the enabled sections. A long press on an open time
 * sheet stores it in _longPressedTimeSheet, which SubmitTimeSheetsForApproval later reads.
 */
using Microsoft.AspNetCore.SignalR.Client;
using MR.Gestures;
using Newtonsoft.Json;
using Syncfusion.XForms.TabView;
using QuataTix.Assets.UIHelpers;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Services;
using QuataTix.ViewModels;
using Syncfusion.XForms.Buttons;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using SQLite;
using System.Xml.Serialization;
using Plugin.SimpleAudioPlayer;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.PopupLayout;

namespace QuataTix.Views.Tablet
{
    public partial class TabletMainPage : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Current volume, shared by SetVolume, the slider handler and PlayNotificationSound. The
        /// .33 and .66 thresholds pick the volume icon.
        /// </summary>
        private double soundVolume;
        private bool soundMuted;
        /// <summary>
        /// Set by SetVolume only when it is about to change the slider value, so the ValueChanged
        /// event that follows plays no sound. PlayNotificationSound clears it the first time it
        /// runs.
        /// </summary>
        private bool suppressNotification;
        /// <summary>
        /// Stays null until an open time sheet summary is long-pressed. SubmitTimeSheetsForApproval
        /// dereferences it.
        /// </summary>
        private TimeSheetListModel _longPressedTimeSheet;
        /// <summary>
        /// Tab items captured by Title in SetLayout before tabView.Items is replaced, so that
        /// enabled ones can be re-added.
        /// </summary>
        private SfTabItem checkInOutTab, projectsTab, timesheetsTab, notiuficationsTab, expensesTab;

        /// <summary>
        /// fabBg's visibility is the menu state. Opening awaits the 405-degree rotation and then
        /// fans the buttons upward without awaiting, so all four slide together. From the bottom up
        /// they go time sheet record (-93), time sheet (-170), expense (-245) and project (-320).
        /// Each label sits about 14 to 15 units lower than its button.
        /// </summary>
        private async void ToggleActionMenu(object sender, EventArgs e)
        {
            fabBg.IsVisible = !fabBg.IsVisible;
            if (fabBg.IsVisible)
            {
                floatingActionBtn.HasShadow = false;

                await floatingActionBtn.RotateTo(405, 300);

                createNewExpenseBtn.IsVisible = true;
                createNewExpenseLbl.IsVisible = true;
                createNewExpenseBtn.TranslateTo(0, -245, 200);
                createNewExpenseLbl.TranslateTo(0, -230, 200);

                createNewProjectBtn.IsVisible = true;
                createNewProjectLbl.IsVisible = true;
                createNewProjectBtn.TranslateTo(0, -320, 200);
                createNewProjectLbl.TranslateTo(0, -306, 200);

                createNewTimeSheetRecordBtn.IsVisible = true;
                createNewTimeSheetRecordLbl.IsVisible = true;
                createNewTimeSheetRecordBtn.TranslateTo(0, -93, 200);
                createNewTimeSheetRecordLbl.TranslateTo(0, -79, 200);

                createNewTimeSheetBtn.IsVisible = true;
                createNewTimeSheetLbl.IsVisible = true;
                createNewTimeSheetBtn.TranslateTo(0, -170, 200);
                createNewTimeSheetLbl.TranslateTo(0, -155, 200);
            }
            else
            {
                // Every slide-back lasts 200 ms, so awaiting only the last label holds the hide
                // step until all of them have roughly finished.
                createNewTimeSheetRecordBtn.TranslateTo(0, 0, 200);
                createNewTimeSheetBtn.TranslateTo(0, 0, 200);
                createNewProjectBtn.TranslateTo(0, 0, 200);
                createNewExpenseBtn.TranslateTo(0, 0, 200);

                createNewTimeSheetRecordLbl.TranslateTo(0, 0, 200);
                createNewProjectLbl.TranslateTo(0, 0, 200);
                createNewTimeSheetLbl.TranslateTo(0, 0, 200);
                await createNewExpenseLbl.TranslateTo(0, 0, 200);

                createNewProjectBtn.IsVisible = false;
                createNewProjectLbl.IsVisible = false;
                createNewTimeSheetBtn.IsVisible = false;
                createNewTimeSheetLbl.IsVisible = false;
                createNewTimeSheetRecordBtn.IsVisible = false;
                createNewTimeSheetRecordLbl.IsVisible = false;
                createNewExpenseBtn.IsVisible = false;
                createNewExpenseLbl.IsVisible = false;

                // The button rotates back only after the menu items are hidden.
                await floatingActionBtn.RotateTo(0, 300);
            }
        }

        /// <summary>
        /// Sender must be an EnvironmentFrameTemplateContainer whose first child is a Frame. That
        /// Frame's content is tinted as pressed feedback. The global active user is switched before
        /// the new TabletMainPage is built and pushed.
        /// </summary>
        public async void NavigateToEnvironment(object sender, TapEventArgs e)
        {
            var env = sender as EnvironmentFrameTemplateContainer;

            ((env.Children[0] as Xamarin.Forms.Frame)?.Content).BackgroundColor = Color.FromHex("#474747");
            // The spinner is shown here but not hidden by this method.
            loading.IsVisible = true;


            SxAppConfig.ActiveUser = env.User;
            await Navigation.PushAsync(new TabletMainPage());
        }

        private void LoadSettings()
        {
            SetVolume();
        }

        /// <summary>
        /// Pushes a LoginPage for the user bound to the tapped environment container.
        /// </summary>
        public async void ReAuthenticate(object sender, TapEventArgs e)
        {
            var user = (sender as EnvironmentFrameTemplateContainer).User;


            await Navigation.PushAsync(new LoginPage(user));
        }

        /// <summary>
        /// Timeline: 1 s wait, 1 s fade in, 1 s hold, 1 s fade out, about 4 s in all. Because it is
        /// async void, callers continue at once. It ends at opacity 0, so the next call fades in
        /// again from zero.
        /// </summary>
        private async void ShowSuccess(string msg)
        {
            successMsg.Text = msg;

            await Task.Delay(1000);
            successBanner.IsVisible = true;

            await successBanner.FadeTo(1, 1000);

            await Task.Delay(1000);

            await successBanner.FadeTo(0, 1000);
            successBanner.IsVisible = false;
        }

        /// <summary>
        /// Reads the first AppSettingsModel row. If it has no stored volume, 0 is written back
        /// through the Update below. Otherwise the stored value is used. If the table has no row,
        /// First throws and the method stops with soundVolume at 0 and the slider and icon
        /// unchanged.
        /// </summary>
        private void SetVolume()
        {
            try
            {
                soundVolume = 0;
                using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                {
                    var appSettings = db.Table<AppSettingsModel>().First();

                    if (!appSettings.soundVolume.HasValue)
                    {
                        appSettings.soundVolume = soundVolume;
                    }
                    else
                    {
                        soundVolume = appSettings.soundVolume.Value;
                    }
                    // A null soundMute counts as not muted.
                    soundMuted = appSettings.soundMute == true;
                    db.Update(appSettings);
                    db.Close();
                }
                // Example: stored 0.5 and slider at 0. The flag becomes true, setting Value raises
                // ValueChanged, and the handler's PlayNotificationSound consumes the flag
                // silently. If the values are already equal, no event fires, so the flag must stay
                // false or it would swallow the user's next change.
                suppressNotification = redSlider.Value != soundVolume;
                redSlider.Value = soundVolume;

                // Example: 0.7 gives the first icon, 0.5 the middle one, and 0.2 the last. Exactly
                // .66 falls into the middle branch and exactly .33 into the last.
                if (soundVolume > .66)
                {
                    volumeIcon = "\ue812";
                }
                else if (soundVolume > .33)
                {
                    volumeIcon = "\ue814";
                }
                else
                {
                    volumeIcon = "\ue813";
                }
                // volumeIcon is still updated while muted, so unmuting restores the right volume
                // icon.
                if (soundMuted)
                {
                    AudioIcon.Text = "\ue811";
                }
                else
                {
                    AudioIcon.Text = volumeIcon;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Creates both tables if missing, then takes one of three paths. With no settings row, it
        /// clears any layouts, inserts a default layout and inserts settings pointing to it. With
        /// settings but no layout, it inserts a default layout and repoints both settings ids. With
        /// both present, it loads the layout whose Id matches the settings' LayoutId.
        /// </summary>
        private void SetLayout()
        {
            int? layoutId = null;
            LayoutModel layoutModel;
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                db.CreateTable<AppSettingsModel>();
                db.CreateTable<LayoutModel>();

                if (db.Table<AppSettingsModel>().Count() == 0)
                {
                    if (db.Table<LayoutModel>().Count() != 0)
                    {
                        db.DeleteAll<LayoutModel>();
                    }
                    // Default layout: four sections enabled in columns 0 to 3, each one column
                    // wide. IsCheckInOutEnabled is not set, so it keeps the model's default.
                    layoutModel = new LayoutModel();
                    layoutModel.Name = "Default Layout";
                    layoutModel.IsProjectsEnabled = true;
                    layoutModel.IsTimesheetsEnabled = true;
                    layoutModel.IsNotificationsEnabled = true;
                    layoutModel.IsCalendarEnabled = true;
                    layoutModel.ProjectsColumn = 0;
                    layoutModel.TimesheetsColumn = 1;
                    layoutModel.NotificationsColumn = 2;
                    layoutModel.CalendarColumn = 3;
                    layoutModel.ProjectsColumnSpan = 1;
                    layoutModel.TimesheetsColumnSpan = 1;
                    layoutModel.NotificationsColumnSpan = 1;
                    layoutModel.CalendarColumnSpan = 1;
                    db.Insert(layoutModel);
                    // The table was emptied just above, so the first row is the one just inserted,
                    // and reading it back yields its assigned Id.
                    layoutModel = db.Table<LayoutModel>().First();
                    layoutId = layoutModel.Id;

                    db.Insert(new AppSettingsModel()
                    {
                        DefaultLayoutId = layoutId,
                        soundVolume = soundVolume,
                        soundMute = soundMuted,
                        LayoutId = layoutId.Value
                    });
                }
                else
                {
                    if (db.Table<LayoutModel>().Count() == 0)
                    {
                        layoutModel = new LayoutModel();
                        layoutModel.Name = "Default Layout";
                        layoutModel.IsProjectsEnabled = true;
                        layoutModel.IsTimesheetsEnabled = true;
                        layoutModel.IsNotificationsEnabled = true;
                        layoutModel.IsCalendarEnabled = true;
                        layoutModel.ProjectsColumn = 0;
                        layoutModel.TimesheetsColumn = 1;
                        layoutModel.NotificationsColumn = 2;
                        layoutModel.CalendarColumn = 3;
                        layoutModel.ProjectsColumnSpan = 1;
                        layoutModel.TimesheetsColumnSpan = 1;
                        layoutModel.NotificationsColumnSpan = 1;
                        layoutModel.CalendarColumnSpan = 1;
                        db.Insert(layoutModel);
                        // The layout table was empty, so the first row is the one just inserted.
                        layoutModel = db.Table<LayoutModel>().First();
                        layoutId = layoutModel.Id;

                        var appSettings = db.Table<AppSettingsModel>().First();
                        appSettings.LayoutId = layoutId.Value;
                        appSettings.DefaultLayoutId = layoutId;
                        db.Update(appSettings);
                    }
                    else
                    {
                        // Loads every layout and filters in memory. If LayoutId matches no row,
                        // First throws InvalidOperationException.
                        layoutId = db.Table<AppSettingsModel>().First().LayoutId;

                        layoutModel = db.Table<LayoutModel>().ToList().Where(x => x.Id == layoutId).First();
                    }
                }
            }

            if (layoutId != null)
            {
                landscapeProjectsListContainer.IsVisible = layoutModel.IsProjectsEnabled;
                projectsTitleContainer.IsVisible = layoutModel.IsProjectsEnabled;
                if (layoutModel.IsProjectsEnabled)
                {
                    // Stored columns are shifted by one, so stored column 0 lands in grid column
                    // 1. For example, the default TimesheetsColumn 1 goes to grid column 2. A
                    // section that is enabled needs non-null column and span values, or .Value
                    // throws.
                    Xamarin.Forms.Grid.SetColumn(landscapeProjectsListContainer, layoutModel.ProjectsColumn.Value + 1);
                    Xamarin.Forms.Grid.SetColumnSpan(landscapeProjectsListContainer, layoutModel.ProjectsColumnSpan.Value);
                    Xamarin.Forms.Grid.SetColumn(projectsTitleContainer, layoutModel.ProjectsColumn.Value + 1);
                    Xamarin.Forms.Grid.SetColumnSpan(projectsTitleContainer, layoutModel.ProjectsColumnSpan.Value);
                    // tempDragGridContainer always follows the projects column and span.
                    Xamarin.Forms.Grid.SetColumn(tempDragGridContainer, layoutModel.ProjectsColumn.Value + 1);
                    Xamarin.Forms.Grid.SetColumnSpan(tempDragGridContainer, layoutModel.ProjectsColumnSpan.Value);
                }

                timeSheetsListContainer.IsVisible = layoutModel.IsTimesheetsEnabled;
                timeSheetsTitleContainer.IsVisible = layoutModel.IsTimesheetsEnabled;
                if (layoutModel.IsTimesheetsEnabled)
                {
                    Xamarin.Forms.Grid.SetColumn(timeSheetsListContainer, layoutModel.TimesheetsColumn.Value + 1);
                    Xamarin.Forms.Grid.SetColumnSpan(timeSheetsListContainer, layoutModel.TimesheetsColumnSpan.Value);
                    Xamarin.Forms.Grid.SetColumn(timeSheetsTitleContainer, layoutModel.TimesheetsColumn.Value + 1);
                    Xamarin.Forms.Grid.SetColumnSpan(timeSheetsTitleContainer, layoutModel.TimesheetsColumnSpan.Value);
                }

                notificationsListContainer.IsVisible = layoutModel.IsNotificationsEnabled;
                notificationsTitleContainer.IsVisible = layoutModel.IsNotificationsEnabled;
                if (layoutModel.IsNotificationsEnabled)
                {
                    Xamarin.Forms.Grid.SetColumn(notificationsListContainer, layoutModel.NotificationsColumn.Value + 1);
                    Xamarin.Forms.Grid.SetColumnSpan(notificationsListContainer, layoutModel.NotificationsColumnSpan.Value);
                    Xamarin.Forms.Grid.SetColumn(notificationsTitleContainer, layoutModel.NotificationsColumn.Value + 1);
                    Xamarin.Forms.Grid.SetColumnSpan(notificationsTitleContainer, layoutModel.NotificationsColumnSpan.Value);
                }

                // The expenses containers are driven by the Calendar flag, column and span.
                expensesListContainer.IsVisible = layoutModel.IsCalendarEnabled;
                expensesTitleContainer.IsVisible = layoutModel.IsCalendarEnabled;
                if (layoutModel.IsCalendarEnabled)
                {
                    Xamarin.Forms.Grid.SetColumn(expensesListContainer, layoutModel.CalendarColumn.Value + 1);
                    Xamarin.Forms.Grid.SetColumnSpan(expensesListContainer, layoutModel.CalendarColumnSpan.Value);
                    Xamarin.Forms.Grid.SetColumn(expensesTitleContainer, layoutModel.CalendarColumn.Value + 1);
                    Xamarin.Forms.Grid.SetColumnSpan(expensesTitleContainer, layoutModel.CalendarColumnSpan.Value);
                }
            }

            // A field is overwritten only when a tab with that Title is present. Later calls see
            // only the tabs kept last time, so fields for removed tabs keep their earlier
            // references.
            if (tabView.Items.Where(x => x.Title == "checkInOutTab").Count() > 0)
            {
                checkInOutTab = tabView.Items.Where(x => x.Title == "checkInOutTab").FirstOrDefault();
            }
            if (tabView.Items.Where(x => x.Title == "projectsTab").Count() > 0)
            {
                projectsTab = tabView.Items.Where(x => x.Title == "projectsTab").FirstOrDefault();
            }
            if (tabView.Items.Where(x => x.Title == "timesheetsTab").Count() > 0)
            {
                timesheetsTab = tabView.Items.Where(x => x.Title == "timesheetsTab").FirstOrDefault();
            }
            if (tabView.Items.Where(x => x.Title == "notificationsTab").Count() > 0)
            {
                notiuficationsTab = tabView.Items.Where(x => x.Title == "notificationsTab").FirstOrDefault();
            }
            if (tabView.Items.Where(x => x.Title == "expensesTab").Count() > 0)
            {
                expensesTab = tabView.Items.Where(x => x.Title == "expensesTab").FirstOrDefault();
            }

            // Tab order is fixed: check-in/out, projects, time sheets, notifications, expenses. A
            // null field would be added as null if its tab was never found.
            TabItemCollection tabItems = new TabItemCollection();

            if (layoutModel.IsCheckInOutEnabled)
            {
                tabItems.Add(checkInOutTab);
                // With the check-in/out tab present, the floating button shows only when
                // screenWidth exceeds screenHeight. Without that tab it always shows.
                floatingActionBtn.IsVisible = screenWidth > screenHeight;
            }
            else
            {
                floatingActionBtn.IsVisible = true;
            }
            if (layoutModel.IsProjectsEnabled)
            {
                tabItems.Add(projectsTab);
            }
            if (layoutModel.IsTimesheetsEnabled)
            {
                tabItems.Add(timesheetsTab);
            }
            if (layoutModel.IsNotificationsEnabled)
            {
                tabItems.Add(notiuficationsTab);
            }
            if (layoutModel.IsCalendarEnabled)
            {
                tabItems.Add(expensesTab);
            }

            // The collection is replaced with an empty one before the rebuilt list is assigned.
            tabView.Items = new TabItemCollection();
            tabView.Items = tabItems;
            tabView.DisplayMode = TabDisplayMode.ImageWithText;
            tabView.TabHeaderPosition = TabHeaderPosition.Bottom;
            tabView.VisibleHeaderCount = 0;
        }

        /// <summary>
        /// Acts only while the selected time sheet type is "open". The week starts on Sunday: a
        /// Wednesday (DayOfWeek 3) moves back 3 days, and the end is that Sunday plus 6 days, a
        /// Saturday.
        /// </summary>
        private void TimeSheetSummaryLongPressing(object sender, LongPressEventArgs e)
        {
            if (_viewModel.SelectedTimeSheetType.Type == "open")
            {
                _longPressedTimeSheet = (sender as TimeSheetSummaryGridTemplateContainer).TimeSheet;
                var currentDate = _longPressedTimeSheet.Date;
                var weekStartDate = currentDate.AddDays(0 - (int)currentDate.DayOfWeek);
                var weekEndDate = weekStartDate.AddDays(6);
                timeSheetSummaryActionTitle.Text = "TIME SHEETS: " + weekStartDate.ToString("MM/dd/yyyy") + " to " + weekEndDate.ToString("MM/dd/yyyy");
                // Shows the overlay and hides the floating button, leaving only the submit action
                // and its title.
                fabBg.IsVisible = true;
                floatingActionBtn.IsVisible = false;

                timeSheetSummaryActionTitle.IsVisible = true;
                submitTimeSheetsBtn.IsVisible = true;
                submitTimeSheetsLbl.IsVisible = true;
            }
        }

        /// <summary>
        /// Relies on an earlier long press having set _longPressedTimeSheet. ToggleLoadingSpinner
        /// is called once before and once after the request, bracketing it with newItemBeingAdded
        /// set. Only a result whose string form is "success" counts as success. On success the view
        /// switches to the submitted tab. Any other text is shown as the error.
        /// </summary>
        private async void SubmitTimeSheetsForApproval(object sender, EventArgs e)
        {
            newItemBeingAdded = true;
            ToggleLoadingSpinner();
            var currentDate = _longPressedTimeSheet.Date;
            BackgroundTapped(sender, new TapEventArgs());
            var result = (await TimeSheetsService.SubmitForApproval(currentDate)).ToString();
            if (result == "success")
            {
                ShowSuccess("Successfully submitted time sheets.");
                TimeSheetTabTapped(timeSheetsSubmittedTab, new TapEventArgs());
            }
            else
            {
                ShowError(result);
            }
            newItemBeingAdded = false;
            ToggleLoadingSpinner();
        }

        /// <summary>
        /// Submits the report of _longPressedExpense. On success it broadcasts "expense submitted
        /// for approval" through MessagingCenter with this page as sender, so subscribers can
        /// react.
        /// </summary>
        private async void SubmitExpenseForApproval(object sender, EventArgs e)
        {
            newItemBeingAdded = true;
            ToggleLoadingSpinner();
            BackgroundTapped(sender, new TapEventArgs());
            var result = (await ExpensesService.SubmitExpenseForApproval(_longPressedExpense.ReportId)).ToString();
            if (result == "success")
            {
                ShowSuccess("Successfully submitted expense.");
                MessagingCenter.Send(this, "expense submitted for approval");
            }
            else
            {
                ShowError(result);
            }
            newItemBeingAdded = false;
            ToggleLoadingSpinner();
        }

        /// <summary>
        /// Same 1 s wait, fade in, hold and fade out timeline as ShowSuccess, on the error banner.
        /// </summary>
        private async void ShowError(string msg)
        {
            errorMsg.Text = msg;

            await Task.Delay(1000);
            errorBanner.IsVisible = true;

            await errorBanner.FadeTo(1, 1000);

            await Task.Delay(1000);

            await errorBanner.FadeTo(0, 1000);
            errorBanner.IsVisible = false;
        }

        /// <summary>
        /// The hub must start before ConnectionId is read, so the registration sent to the service
        /// carries the live id. Because this returns Task, failures reach the awaiting caller.
        /// </summary>
        public async Task ConnectToHub()
        {
            await _hubConnection.StartAsync();
            var device = new DeviceConnectionModel()
            {
                ConnectionId = _hubConnection.ConnectionId,
                IsConnected = true
            };
            await _deviceConnectionService.SubmitConnection(device);
        }

        /// <summary>
        /// Flips mute and shows either the muted icon or the current volume icon. Only soundMute is
        /// written to the settings row.
        /// </summary>
        public void ToggleAudio(object sender, TapEventArgs e)
        {
            soundMuted = !soundMuted;
            if (soundMuted)
            {
                AudioIcon.Text = "\ue811";
            }
            else
            {
                AudioIcon.Text = volumeIcon;
            }

            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                var appSettings = db.Table<AppSettingsModel>().First();
                appSettings.soundMute = soundMuted;

                db.Update(appSettings);
                db.Close();
            }
        }

        /// <summary>
        /// Runs for user drags and for the assignment in SetVolume. The icon always shows the
        /// volume level here. A user drag also clears mute in memory, since suppressNotification is
        /// false then.
        /// </summary>
        public void OnSliderValueChanged(object sender, ValueChangedEventArgs args)
        {
            soundVolume = args.NewValue;
            if (soundVolume > .66)
            {
                volumeIcon = "\ue812";
            }
            else if (soundVolume > .33)
            {
                volumeIcon = "\ue814";
            }
            else
            {
                volumeIcon = "\ue813";
            }
            AudioIcon.Text = volumeIcon;

            // The player volume follows every change. Only soundVolume is persisted, not the mute
            // flag.
            _audioPlayer.Volume = soundVolume;
            soundMuted = soundMuted && suppressNotification; // setting the saved volume (SetVolume) keeps the saved mute

            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                var appSettings = db.Table<AppSettingsModel>().First();
                appSettings.soundVolume = soundVolume;

                db.Update(appSettings);
                db.Close();
            }
            // Plays a preview after each change, unless the change came from SetVolume or the page
            // is muted.
            PlayNotificationSound();
        }

        /// <summary>
        /// suppressNotification is a one-shot flag: the call that sees it clears it and plays
        /// nothing.
        /// </summary>
        private void PlayNotificationSound()
        {
            if (suppressNotification)
            {
                suppressNotification = false;
                return;
            }
            if (!soundMuted)
            {
                _audioPlayer.Volume = soundVolume;
                _audioPlayer.Play();
            }
        }

        /// <summary>
        /// After a pan, a new-item highlight stays visible for 2 s before it is cleared.
        /// </summary>
        private async void UnHighlightProjects(object sender, PanEventArgs e)
        {
            if (portraitProjectsColumnView.viewModel.IsNewHighlighted)
            {
                await Task.Delay(2000);
                portraitProjectsColumnView.viewModel.IsNewHighlighted = false;
            }
        }

        /// <summary>
        /// The three checks are independent. The tapped tab turns active and the others fall back
        /// to the inactive border and grey text. Personal selects option 0, team option 1 and
        /// subordinate option 2. If the sender matches none of them, all three look inactive and
        /// the selection is unchanged.
        /// </summary>
        private void ProjectTabTapped(object sender, TapEventArgs e)
        {
            var tab = sender as MR.Gestures.StackLayout;
            var inactiveColor = (Color)Xamarin.Forms.Application.Current.Resources["loginBgColor"];
            var activeColor = (Color)Xamarin.Forms.Application.Current.Resources["systemxSecondaryColor"];
            if (tab.Equals(personalTab))
            {
                _viewModel.SelectedProjectType = _viewModel.ProjectTypeOptions[0];
                personalTabBorder.BackgroundColor = activeColor;
                personalTabLbl.TextColor = activeColor;
            }
            else
            {
                personalTabBorder.BackgroundColor = inactiveColor;
                personalTabLbl.TextColor = Color.FromHex("#DBDBDB");
            }

            if (tab.Equals(subordinateTab))
            {
                _viewModel.SelectedProjectType = _viewModel.ProjectTypeOptions[2];
                subordinateTabBorder.BackgroundColor = activeColor;
                subordinateTabLbl.TextColor = activeColor;
            }
            else
            {
                subordinateTabBorder.BackgroundColor = inactiveColor;
                subordinateTabLbl.TextColor = Color.FromHex("#DBDBDB");
            }

            if (tab.Equals(teamTab))
            {
                _viewModel.SelectedProjectType = _viewModel.ProjectTypeOptions[1];
                teamTabBorder.BackgroundColor = activeColor;
                teamTabLbl.TextColor = activeColor;
            }
            else
            {
                teamTabBorder.BackgroundColor = inactiveColor;
                teamTabLbl.TextColor = Color.FromHex("#DBDBDB");
            }
        }
    }
}
