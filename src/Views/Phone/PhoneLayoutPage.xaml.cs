/*
 * Lets the user choose which app sections the phone layout shows, and set GPS auto check-in and
 * location permission, saving the choices to the local SQLite database. OnAppearing reads the
 * single settings row and the default layout, then RenderControls fills the section switches from
 * the active layout. GetWorker and GetLocationPermission fill the other two switches.
 * ActivateLayout copies the switches back into renderedLayout, saves it, points the settings at
 * it, applies the GPS and permission changes and notifies listeners before leaving the page.
 * ResetLayout only reloads the default values into the switches, and nothing is stored until
 * ActivateLayout runs.
 */
using Rg.Plugins.Popup.Services;
using SQLite;
using Syncfusion.XForms.Buttons;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Services;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuataTix.Models.Workers;

namespace QuataTix.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneLayoutPage : ContentPage
    {
        int defaultLayoutId;
        int activeLayoutId;
        /// <summary>
        /// The layout whose flags are on the switches. ActivateLayout overwrites and saves it, so
        /// RenderControls must have run first.
        /// </summary>
        LayoutModel renderedLayout;
        LayoutModel defaultLayout;
        AppSettingsModel appSettings;

        readonly ILocationPermission _locationPermission;
        WorkerReadModel worker;

        public PhoneLayoutPage()
        {
            InitializeComponent();
            _locationPermission = App.Container.GetInstance<ILocationPermission>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            using (SQLiteConnection con = new SQLiteConnection(SxAppConfig.DatabaseLocation, true))
            {
                // First throws if no settings row exists, so the page needs one.
                appSettings = con.Table<AppSettingsModel>().First();
                activeLayoutId = appSettings.LayoutId;
                defaultLayoutId = (int) appSettings.DefaultLayoutId;

                defaultLayout = con.Table<LayoutModel>().Where(x => x.Id == defaultLayoutId).First();

                RenderControls(activeLayoutId);

                con.Close();
            }

            GetWorker();
            GetLocationPermission();
        }

        /// <summary>
        /// Async void, so it finishes after OnAppearing returns and sets the GPS switch once the
        /// worker arrives. A null worker or flag leaves the switch as it was.
        /// </summary>
        private async void GetWorker()
        {
            worker = await WorkerService.GetCurrent();
            if (worker is null || worker.IsAutoCheckIn is null)
                return;

            // A value of 1 turns the switch on, and any other value turns it off.
            gpsSwitch.IsOn = worker.IsAutoCheckIn == 1 ? true : false;
        }

        private void GetLocationPermission()
        {
            locationSwitch.IsOn = _locationPermission.GetPermissionLocation();
        }

        void RenderControls(int id)
        {
            using (SQLiteConnection con = new SQLiteConnection(SxAppConfig.DatabaseLocation, true))
            {
                renderedLayout = con.Table<LayoutModel>().Where(x => x.Id == id).First();

                checkInOutSwitch.IsOn = renderedLayout.IsCheckInOutEnabled;
                projectsSwitch.IsOn = renderedLayout.IsProjectsEnabled;
                timesheetsSwitch.IsOn = renderedLayout.IsTimesheetsEnabled;
                notificationsSwitch.IsOn = renderedLayout.IsNotificationsEnabled;
                calendarSwitch.IsOn = renderedLayout.IsCalendarEnabled;

                con.Close();
            }
        }

        /// <summary>
        /// True only when all five section flags equal the default layout's flags. Id and
        /// ChangesMade are not compared.
        /// </summary>
        bool CompareToDefault(LayoutModel layout)
        {
            if(layout.IsCheckInOutEnabled == defaultLayout.IsCheckInOutEnabled
                && layout.IsProjectsEnabled == defaultLayout.IsProjectsEnabled
                && layout.IsTimesheetsEnabled == defaultLayout.IsTimesheetsEnabled
                && layout.IsNotificationsEnabled == defaultLayout.IsNotificationsEnabled
                && layout.IsCalendarEnabled == defaultLayout.IsCalendarEnabled
                )
            {
                return true;
            }

            return false;
        }

        async void ActivateLayout(object sender, EventArgs e)
        {
            renderedLayout.IsCheckInOutEnabled = (bool) checkInOutSwitch.IsOn;
            renderedLayout.IsProjectsEnabled = (bool) projectsSwitch.IsOn;
            renderedLayout.IsTimesheetsEnabled = (bool) timesheetsSwitch.IsOn;
            renderedLayout.IsNotificationsEnabled = (bool) notificationsSwitch.IsOn ;
            renderedLayout.IsCalendarEnabled = (bool) calendarSwitch.IsOn ;

            #region DB
            int layoutId;
            using (SQLiteConnection con = new SQLiteConnection(SxAppConfig.DatabaseLocation, true))
            {
                // A layout identical to the default reactivates the default row instead of storing
                // a copy.
                if (!CompareToDefault(renderedLayout))
                {
                    // With no non-default row, the layout is inserted. Otherwise the first
                    // non-default row is overwritten, so one custom row is reused.
                    if(con.Table<LayoutModel>().Where(x => x.Id != defaultLayoutId).Count() == 0)
                    {
                        renderedLayout.ChangesMade = true;
                        con.Insert(renderedLayout);
                        // The new row's Id is read back by querying again after the insert.
                        layoutId = con.Table<LayoutModel>().Where(x => x.Id != defaultLayoutId).First().Id;
                    }
                    else
                    {
                        layoutId = con.Table<LayoutModel>().Where(x => x.Id != defaultLayoutId).First().Id;
                        // Taking that row's Id makes Update overwrite the custom row, not the row
                        // the layout was loaded from.
                        renderedLayout.Id = layoutId;
                        renderedLayout.ChangesMade = true;
                        con.Update(renderedLayout);
                    }

                    appSettings.LayoutId = layoutId;
                }
                else
                {
                    defaultLayout.ChangesMade = true;
                    con.Update(defaultLayout);
                    appSettings.LayoutId = defaultLayoutId;
                }

                con.Update(appSettings);

                con.Close();
            }
            #endregion

            // The call takes no value, so it runs only when the switch and the stored flag differ.
            // A null worker counts as off.
            if (gpsSwitch.IsOn != (worker?.IsAutoCheckIn == 1 ? true : false))
            {
                await WorkerService.ToggleAutoCheckIn();
            }

            // location permissions

            if (locationSwitch.IsOn != _locationPermission.GetPermissionLocation())
            {
                // Turning the switch on clears the active user's stored location answers and then
                // asks listeners by message to request permission. Turning it off declines
                // directly.
                if (locationSwitch.IsOn == true)
                {
                    SetPermissionsDefault();
                    MessagingCenter.Send(this, "toggle location permission");
                }
                else
                    _locationPermission.DeclinePermissions();
            }

            // Sent before popping so listeners rebuild with the layout just saved.
            MessagingCenter.Send(this, "load layout");

            await Navigation.PopAsync();
        }

        void ResetLayout(object sender, EventArgs e)
        {
            // Only the five section switches change, and nothing is saved here.
            RenderControls(defaultLayoutId);
        }

        async void xIcon_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            // Closing turns the icon red, closes the menu and pops without saving any switch.
            xIcon.TextColor = Color.FromHex("EC0000");

            MessagingCenter.Send(this, "close action button menu");

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Sets both location permission flags of the active user's row to null and replaces
        /// SxAppConfig.ActiveUser with that row. It returns quietly when there is no active user or
        /// no matching row, and it swallows any exception.
        /// </summary>
        public void SetPermissionsDefault()
        {
            try
            {
                var user = SxAppConfig.ActiveUser;

                if (user is null)
                {
                    return;
                }

                var connection = new SQLiteConnection(SxAppConfig.DatabaseLocation, true);
                var table = connection.Table<UserModel>();
                // The query built above runs only at FirstOrDefault, so this table exists before
                // it is read.
                connection.CreateTable<UserModel>();

                var current = table.Where(x => x.Id == user.Id).FirstOrDefault();

                if (current is null)
                {
                    connection.Close();
                    return;
                }

                current.IsPermissionLocation = null;
                current.IsPermissionLocationAlways = null;
                connection.Update(current);
                connection.Close();

                SxAppConfig.ActiveUser = current;
            }
            catch (Exception)
            {
            }
        }
    }
}
