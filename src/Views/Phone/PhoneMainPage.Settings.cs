/*
 * Keeps the phone main page's sound, layout and connection state in step with the local SQLite
 * settings. The volume slider, the mute tap and SetVolume all read or write the first
 * AppSettingsModel row, and they share soundVolume, soundMuted and the one-shot
 * suppressNotification flag that PlayNotificationSound consumes. SetLayout makes sure a layout and
 * a settings row exist, loads the selected layout, and rebuilds the tab view in a fixed order,
 * with each tab's edge arrows matching its neighbours. ConnectToHub registers this device's hub
 * connection id with the device connection service, and CreateGps submits one location fix.
 */
using MR.Gestures;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SQLite;
using QuataTix.Models;
using QuataTix.Models.Workers;
using QuataTix.Services;
using System;
using Syncfusion.SfNavigationDrawer.XForms;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using QuataTix.Helpers;
using Plugin.SimpleAudioPlayer;
using Syncfusion.XForms.TabView;

namespace QuataTix.Views.Phone
{
    public partial class PhoneMainPage : ContentPage
    {
        /// <summary>
        /// Layout chosen by the settings row's LayoutId; set by SetLayout and read only there.
        /// </summary>
        private LayoutModel layoutModel;
        private ISimpleAudioPlayer _audioPlayer;
        /// <summary>
        /// Last volume from the slider or the database, compared against the .33 and .66 icon
        /// thresholds.
        /// </summary>
        private double soundVolume;
        private bool soundMuted;
        /// <summary>
        /// When set, the next PlayNotificationSound call plays nothing and clears the flag, so it
        /// silences exactly one sound.
        /// </summary>
        private bool suppressNotification;

        public async Task ConnectToHub()
        {
            // Any exception from starting the hub or submitting the connection is caught, so the
            // awaiting caller's task finishes normally either way.
            try
            {
                await _hubConnection.StartAsync();
            
                // The connection id is read only after StartAsync, because the SignalR client
                // assigns it when the connection starts.
                var deviceModel = new DeviceConnectionModel
                {
                    ConnectionId = _hubConnection.ConnectionId,
                    IsConnected = true
                };
            
                await _deviceConnectionService.SubmitConnection(deviceModel);
            }
            catch (Exception e)
            {
            
            }
        
        }



        private async void UnHighlightProjects(object sender, PanEventArgs e)
        {
            // Pan events can fire many times, so several delays may be pending; each one only
            // clears the flag again after two seconds.
            if (projectsColumnView.viewModel.IsNewHighlighted == true)
            {
                await Task.Delay(2000);
                projectsColumnView.viewModel.IsNewHighlighted = false;
            }
        }


        #region AUDIO

        public void ToggleAudio(object sender, TapEventArgs e)
        {
            // Unmuting restores whatever volumeIcon the last slider change or SetVolume chose, not
            // a fixed glyph.
            soundMuted = !soundMuted;
            if (soundMuted)
            {
                AudioIcon.Text = "\ue811";

            }
            else
            {
                AudioIcon.Text = volumeIcon;

            }
            using (var conn = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                // Assumes a settings row exists; First throws on an empty table.
                var appSettings = conn.Table<AppSettingsModel>().First();
                appSettings.soundMute = soundMuted;
                conn.Update(appSettings);
                conn.Close();
            }

        }

        public void OnSliderValueChanged(object sender, ValueChangedEventArgs args)
        {
            soundVolume = args.NewValue;

            // Picks one of three glyphs, e.g. 0.8 gives the top one, 0.5 and exactly 0.66 give the
            // middle one, and 0.33 or less gives the lowest.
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

            _audioPlayer.Volume = soundVolume;

            // Moving the slider always unmutes, and the mute state stored below is overwritten
            // with false.
            soundMuted = false;

            // Plays a sample at the new volume unless suppressNotification was set, as SetVolume
            // does around its own slider update.
            PlayNotificationSound();

            using (var conn = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                var appSettings = conn.Table<AppSettingsModel>().First();
                appSettings.soundVolume = soundVolume;
                appSettings.soundMute = soundMuted;
                conn.Update(appSettings);
                conn.Close();
            }
        }

        private void PlayNotificationSound()
        {
            // The flag is cleared without checking mute, so a suppressed call never plays even
            // when sound is on.
            if (suppressNotification == true)
            {
                suppressNotification = false;
            }
            else
            {
                if (soundMuted == false)
                {
                    // Volume is reapplied on every play so the player matches soundVolume even if
                    // it was changed elsewhere.
                    _audioPlayer.Volume = soundVolume;
                    _audioPlayer.Play();
                }
            }
        }
        #endregion


        #region Layout Events

        public async void EditLayoutTapped(object sender, TapEventArgs e)
        {
            // The highlight is removed two seconds after PushAsync completes, not when the layout
            // page closes.
            MR.Gestures.StackLayout item = sender as MR.Gestures.StackLayout;
            item.BackgroundColor = Color.FromHex("#494949");
            sidebar.ToggleDrawer();
            await Navigation.PushAsync(new PhoneLayoutPage());
            await Task.Delay(2000);
            item.BackgroundColor = Color.Transparent;

        }

        #endregion

        private void LoadSettings()
        {
            SetVolume();
        }

        private async void CreateGps()
        {
            try
            {
                // A null fix ends the method silently, and any exception is also swallowed;
                // because it is async void, callers cannot await or observe it.
                var gps = await Geolocation.GetLocationAsync();
                if (gps == null) return;
                WorkerService.CreateGps(new WorkerGpsSubmitModel()
                {
                    Latitude = gps.Latitude,
                    Longitude = gps.Longitude
                });
            }
            catch (Exception e)
            {
                return;
            }
        }

        

        private void SetVolume()
        {
            // Zero is the fallback volume when the stored value is null.
            soundVolume = 0;
            using (var conn = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                var appSettings = conn.Table<AppSettingsModel>().First();

                // A null stored volume is replaced by 0, and the Update below writes that default
                // back.
                if (appSettings.soundVolume == null) { appSettings.soundVolume = soundVolume; }
                else
                {
                    soundVolume = (double)appSettings.soundVolume;
                }

                // Raising the flag around the slider assignment means that, if the slider's change
                // handler is OnSliderValueChanged, its sample sound is skipped; the flag is
                // cleared afterwards in case no handler consumed it.
                suppressNotification = true;
                redSlider.Value = soundVolume;
                suppressNotification = false;
                // A null soundMute counts as not muted.
                soundMuted = appSettings.soundMute == true;

                conn.Update(appSettings);
                conn.Close();
            }

            // Same thresholds as OnSliderValueChanged, so the icon matches whichever path set the
            // volume.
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

            // When muted, the muted glyph is shown while volumeIcon still holds the level icon for
            // later unmuting.
            if (soundMuted)
            {
                AudioIcon.Text = "\ue811";
            }
            else
            {
                AudioIcon.Text = volumeIcon;
            }
        }



        private void SetLayout()
        {
            int? layoutId = null;
            layoutModel = new LayoutModel();
            using (var conn = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                // The table is created if missing before it is counted, so a fresh database gets a
                // default layout with all five sections in columns 0 to 4.
                conn.CreateTable<LayoutModel>();
                if (conn.Table<LayoutModel>().Count() == 0)
                {
                    conn.Insert(new LayoutModel
                    {
                        Name = "Default Layout",
                        IsCheckInOutEnabled = true,
                        IsProjectsEnabled = true,
                        IsTimesheetsEnabled = true,
                        IsNotificationsEnabled = true,
                        IsCalendarEnabled = true,
                        CheckInOutColumn = 0,
                        ProjectsColumn = 1,
                        TimesheetsColumn = 2,
                        NotificationsColumn = 3,
                        CalendarColumn = 4,
                        CheckInOutColumnSpan = 1,
                        ProjectsColumnSpan = 1,
                        TimesheetsColumnSpan = 1,
                        NotificationsColumnSpan = 1,
                        CalendarColumnSpan = 1,
                        ChangesMade = true
                    });

                    conn.CreateTable<AppSettingsModel>();
                    // A settings row left over from before the layout table existed is pointed at
                    // the newly seeded layout, which is then the first row.
                    var appSettings = conn.Table<AppSettingsModel>().FirstOrDefault();
                    if (appSettings != null)
                    {
                        appSettings.LayoutId = conn.Table<LayoutModel>().First().Id;
                        appSettings.DefaultLayoutId = appSettings.LayoutId;
                        conn.Update(appSettings);
                    }
                }

                conn.CreateTable<AppSettingsModel>();
                if (conn.Table<AppSettingsModel>().Count() == 0)
                {
                    // With no settings row, the first layout becomes both the current and the
                    // default layout.
                    layoutId = conn.Table<LayoutModel>().First().Id;
                    conn.Insert(new AppSettingsModel
                    {
                        LayoutId = (int)layoutId,
                        DefaultLayoutId = layoutId
                    });
                }
                else
                {
                    layoutId = conn.Table<AppSettingsModel>().First().LayoutId;
                }

                // First throws if the stored LayoutId matches no layout row.
                layoutModel = conn.Table<LayoutModel>().Where(x => x.Id == layoutId).First();
                conn.Close();
            }
            // Tabs are rebuilt only when the layout is flagged as changed; otherwise the existing
            // tab view stays as it is.
            if (layoutModel.ChangesMade == false) { return; }

            // Tabs present in the view are captured into fields before Items is replaced, so a tab
            // dropped by an earlier rebuild is still held and can be added back later.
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
            // Tabs are added in a fixed order: check-in/out, projects, timesheets, notifications,
            // calendar (the expensesTab item). A right arrow shows only when a later tab is
            // enabled and a left arrow only when an earlier one is. For example, with only
            // projects and notifications enabled, projects shows just its right arrow and
            // notifications just its left.
            var tabsCollection = new TabItemCollection();
            if (layoutModel.IsCheckInOutEnabled == true)
            {
                tabsCollection.Add(checkInOutTab);
                if (layoutModel.IsProjectsEnabled == false && layoutModel.IsTimesheetsEnabled == false && layoutModel.IsNotificationsEnabled == false && layoutModel.IsCalendarEnabled == false)
                {
                    rightArrowCheckInOut.IsVisible = false;
                }
                else
                {
                    rightArrowCheckInOut.IsVisible = true;
                }
                // The floating action button appears only when the check-in/out tab is disabled.
                floatingActionBtn.IsVisible = false;
            }
            else
            {
                floatingActionBtn.IsVisible = true;
            }
            if (layoutModel.IsProjectsEnabled == true)
            {
                tabsCollection.Add(projectsTab);
                if (layoutModel.IsTimesheetsEnabled == false && layoutModel.IsNotificationsEnabled == false && layoutModel.IsCalendarEnabled == false)
                {
                    rightArrowProjects.IsVisible = false;
                }
                else
                {
                    rightArrowProjects.IsVisible = true;
                }
                if (layoutModel.IsCheckInOutEnabled == false)
                {
                    leftArrowProjects.IsVisible = false;
                }
                else
                {
                    leftArrowProjects.IsVisible = true;
                }
            }
            if (layoutModel.IsTimesheetsEnabled == true)
            {
                tabsCollection.Add(timesheetsTab);
                if (layoutModel.IsProjectsEnabled == false && layoutModel.IsCheckInOutEnabled == false)
                {
                    leftArrowTimeSHeets.IsVisible = false;
                }
                else
                {
                    leftArrowTimeSHeets.IsVisible = true;
                }
                if (layoutModel.IsNotificationsEnabled == false && layoutModel.IsCalendarEnabled == false)
                {
                    rightArrowTimeSHeets.IsVisible = false;
                }
                else
                {
                    rightArrowTimeSHeets.IsVisible = true;
                }
            }
            if (layoutModel.IsNotificationsEnabled == true)
            {
                tabsCollection.Add(notiuficationsTab);
                if (layoutModel.IsCheckInOutEnabled == false && layoutModel.IsProjectsEnabled == false && layoutModel.IsTimesheetsEnabled == false)
                {
                    leftArrowNotifications.IsVisible = false;
                }
                else
                {
                    leftArrowNotifications.IsVisible = true;
                }
                if (layoutModel.IsCalendarEnabled == false)
                {
                    rightArrowNotifications.IsVisible = false;
                }
                else
                {
                    rightArrowNotifications.IsVisible = true;
                }
            }
            if (layoutModel.IsCalendarEnabled == true)
            {
                tabsCollection.Add(expensesTab);
                if (layoutModel.IsCheckInOutEnabled == false && layoutModel.IsTimesheetsEnabled == false && layoutModel.IsNotificationsEnabled == false && layoutModel.IsProjectsEnabled == false)
                {
                    leftArrowExpenses.IsVisible = false;
                }
                else
                {
                    leftArrowExpenses.IsVisible = true;
                }
            }
            tabView.Items = new TabItemCollection();
            tabView.Items = tabsCollection;
            // Headers are hidden, so moving between tabs depends on the arrows set above.
            tabView.DisplayMode = TabDisplayMode.NoHeader;
            tabView.TabHeaderPosition = TabHeaderPosition.Bottom;
            tabView.VisibleHeaderCount = 0;
        }
    }
}
