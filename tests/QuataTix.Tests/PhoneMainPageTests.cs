/*
 * Drives the phone dashboard end to end through the shared AppTest harness. Each test seeds or
 * edits the in-memory Store, logs in through the UI, sends text commands with Phone.Do, and checks
 * three things: the returned screen dump, the local SQLite database at
 * SxAppConfig.DatabaseLocation, and the Store's own records. Hub pushes reach the app on their own
 * thread, so tests that wait for them poll the screen before asserting. Restart checks call Stop,
 * edit the database while the app is down, then Start and pick the saved environment again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using QuataTix.Assets.UIHelpers;
using QuataTix.Helpers;
using QuataTix.Host;
using QuataTix.Models;
using QuataTix.Server;
using Wire = QuataTix.Server.Wire;
using QuataTix.Views;
using QuataTix.Views.Phone;
using SQLite;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xunit;

namespace QuataTix.Tests
{
    /// <summary>
    /// Wendy and As look the worker up in the Store on every access, so they see changes a test
    /// makes after login.
    /// </summary>
    public class PhoneMainPageTests : AppTest
    {
        // Logs in on a phone and agrees to the location data popup the check in/out column shows first.
        Phone LogInPhone(string platform = Device.Android)
        {
            // platform defaults to Android; only the iOS position test passes another value.
            LogIn("phone", platform: platform);
            Phone.Do("tap 2");
            return Phone;
        }

        Worker Wendy => Store.FindWorker("demo", "worker@demo.example");

        /// <summary>
        /// Builds the server-side caller identity for the demo tenant, so Store calls act as that
        /// worker.
        /// </summary>
        Caller As(string email) => new Caller(Store.GetTenant("demo"), Store.FindWorker("demo", email));

        // The hub's pushes come on their own: waits until the screen shows the text, then until the UI is idle.
        string WaitFor(string text)
        {
            // Polls for at most 50 × 100 ms, about five seconds. If the text never shows, the loop
            // ends without failing and the caller's assertion on the returned screen reports it.
            for (var i = 0; i < 50 && !Phone.Screen().Contains(text); i++)
                Thread.Sleep(100);
            // The push may still be re-rendering the column after the text first appears, so the
            // screen is read again only once the UI has settled.
            Phone.Ui.WaitIdle(TimeSpan.FromSeconds(15));
            return Phone.Screen();
        }

        static UserModel SavedUser(string environment)
        {
            // A fresh connection per call reads what the app has committed so far. Single throws
            // if the environment has no saved user or more than one.
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                return db.Table<UserModel>().Single(u => u.Environment == environment);
        }

        [Fact]
        public void The_default_layout_shows_every_tab_and_each_column_loads_by_its_filter()
        {
            // Four weeks back, so the sheet lands in a different week from the seeded ones and the
            // week dropdown ends up with exactly two entries.
            var older = DateTime.Today.AddDays(-28);
            Store.CreateTimeSheet(As("worker@demo.example"), new Wire.TimeSheetListSubmitModel { Date = older, Started = "9:00 AM", Finished = "" });
            Store.SubmitWeek(As("worker@demo.example"), older);
            var notifications = Store.GetTenant("demo").Notifications;
            notifications.Single(n => n.Id == 101).CreatedAt = Store.Now; // "Project Assigned" today, "Time Sheet Approved" yesterday, at any hour
            notifications.Single(n => n.Id == 102).CreatedAt = Store.Today.AddDays(-1).AddHours(12);
            LogInPhone();

            // On first login the settings row must point at the layout created as "Default
            // Layout".
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                Assert.Equal(db.Table<LayoutModel>().Single(l => l.Name == "Default Layout").Id, db.Table<AppSettingsModel>().Single().LayoutId);
            Assert.Equal(new[] { "checkInOutTab", "projectsTab", "timesheetsTab", "notificationsTab", "expensesTab" },
                Phone.Find<SfTabView>("tabView").Items.Select(i => i.Title));

            // The right arrow moves from check in/out to the projects column. Its default tab
            // lacks PRJ-0003, which only the team tab lists.
            Assert.DoesNotContain("Data Migration", Phone.Do("tap rightArrowCheckInOut"));
            Assert.Contains("\"PRJ-0003: Data Migration\"", Phone.Do("tap teamTab"));

            Phone.Do("tap rightArrowProjects");
            // Formats a date the way the time sheet list labels it: upper-case month abbreviation,
            // two-digit day, year and weekday, in quotes as in the screen dump.
            string Day(DateTime date) => "\"" + date.ToString("MMM dd, yyyy, ddd").ToUpper() + "\"";
            // The newest submitted sheet other than the one created above. It must show under the
            // submitted tab and disappear once the older week is picked.
            var lastWeek = Store.TimeSheetsOf("demo", Wendy.Id).First(s => s.StatusId == SheetStatus.Submitted && s.Date > older).Date;
            Assert.Contains(Day(lastWeek), Phone.Do("tap timeSheetsSubmittedTab"));
            var weeks = Phone.Find<SfComboBox>("timeSheetWeekDropdown").DataSource.Cast<Models.TimeSheets.TimeSheetWeekReadModel>().ToList();
            Assert.Equal(2, weeks.Count);
            // Scrolling first loads a later page. Picking a week afterwards must reload from page
            // one, or the older week's sheet would be missing.
            Phone.Do("scroll timeSheetsList"); // a week picked after paging is read from its first page
            // Picks the dropdown entry whose first and last day enclose older.
            var picked = Phone.Do("pick timeSheetWeekDropdown " + weeks.Single(w => w.WeekFirstDay <= older && older <= w.WeekLastDay).Name);
            Assert.Contains(Day(older), picked);
            Assert.DoesNotContain(Day(lastWeek), picked);

            Phone.Do("tap rightArrowTimeSHeets");
            var unread = Phone.Do("tap notificationsNewTab");
            Assert.Contains("\"Expenses Approved\"", unread);
            Assert.DoesNotContain("\"Quote Requested\"", unread);
            // The date tab reveals the calendar, and picking a range filters by CreatedAt. The
            // range starts and ends on the same day, yesterday: notification 102 (noon yesterday)
            // matches and 101 (today) does not.
            Phone.Do("tap notificationsDateTab");
            Assert.True(Phone.Find<VisualElement>("notifcalendar").IsVisible);
            var day = DateTime.Today.AddDays(-1);
            var byDate = Phone.Do("pick notifcalendar " + day.ToString("yyyy-MM-dd") + ".." + day.ToString("yyyy-MM-dd"));
            Assert.Contains("\"Time Sheet Approved\"", byDate);
            Assert.DoesNotContain("\"Project Assigned\"", byDate);

            Phone.Do("tap rightArrowNotifications");
            Assert.Contains("\"ER-22: Conference trip\"", Phone.Do("tap expensesSubmittedTab"));
            Assert.Contains("\"ER-21: Client visits\"", Phone.Do("tap expensesClosedTab"));
        }

        [Fact]
        public void Scrolling_to_the_end_of_the_notifications_loads_the_next_page()
        {
            // Adds 25 notifications on top of the seeded ones. The first page shows 20 tiles and
            // one scroll appends the remaining 9, for 29.
            for (var i = 0; i < 25; i++)
                Store.AddNotification("demo", Wendy.Id, "Reminder " + i, "Fill in your time sheet");
            LogInPhone();
            Phone.Do("pick tabView notificationsTab");
            // Counts only notification tiles, so other children of the list layout do not affect
            // the numbers.
            int Tiles() => Phone.Find<StackLayout>("notificationList").Children.OfType<NotificationGridTemplateContainer>().Count();

            Assert.Equal(20, Tiles());
            Phone.Do("scroll notificationList");
            Assert.Equal(29, Tiles());
        }

        [Fact]
        public void Taps_open_the_forms_and_long_presses_submit_an_open_week_and_report()
        {
            // Adds a record dated today, so the time sheet list has a summary tile at index 0 and
            // a record tile at index 1.
            Store.CreateRecord(As("worker@demo.example"), new Wire.TimeSheetRecordSubmitModel { ProjectId = 1, ClientId = 1, DurationHours = 2, TimeAttendanceDate = DateTime.Today, WorkShift = "Regular Hours" });
            LogInPhone();
            Phone.Do("pick tabView projectsTab");
            Phone.Do("tap projectsList/0");
            Assert.Equal("EDIT PROJECT:PRJ-0001", Phone.Find<Label>("title").Text);
            Phone.Do("back");
            // A long press opens the tile's action buttons. Adding to time sheets must open the
            // record form with the pressed project already selected.
            Phone.Do("press projectsList/0");
            Phone.Do("tap addProjectToTimeSheetsBtn");
            Assert.Equal("Website Redesign", ((Models.SimpleProjectModel)Phone.Find<SfComboBox>("projectDropdown").SelectedItem).ProjectName);
            Phone.Do("back");

            Phone.Do("pick tabView timesheetsTab");
            Phone.Do("tap timeSheetsList/1");
            Assert.IsType<PhoneTimeSheetRecordFormPage>(CurrentPage);
            Phone.Do("back");
            Phone.Do("tap timeSheetsList/0");
            Assert.IsType<PhoneTimeSheetSummaryFormPage>(CurrentPage);
            Phone.Do("back");
            // Submitting from the summary's long press must leave no open sheet in the Store and
            // no summary tile on the screen.
            Phone.Do("press timeSheetsList/0");
            var screen = Phone.Do("tap submitTimeSheetsBtn");
            Assert.DoesNotContain(Store.TimeSheetsOf("demo", Wendy.Id), s => s.StatusId == SheetStatus.Open);
            Assert.DoesNotContain("TimeSheetSummaryGridTemplateContainer", screen);

            Phone.Do("pick tabView expensesTab");
            Phone.Do("tap expensesList/1");
            Assert.Equal("EDIT EXPENSE FOR ER-23", Phone.Find<Label>("title").Text);
            Phone.Do("back");
            Phone.Do("press expensesList/0");
            Phone.Do("tap submitExpenseBtn");
            // The report list is read under Store.Sync, the lock the Store's other callers share.
            lock (Store.Sync)
                Assert.Equal(ExpenseStatus.Submitted, Store.GetTenant("demo").ExpenseReports.Single(r => r.ReportId == 23).Status);
        }

        [Fact]
        public void The_notification_strip_toggles_read_and_a_tap_opens_the_page_that_marks_it_unread()
        {
            LogInPhone();
            Phone.Do("pick tabView notificationsTab");
            // Re-reads notification 101 under the Store lock on each call, so the checks below see
            // the server's current acknowledgement.
            Notification Assigned() { lock (Store.Sync) return Store.GetTenant("demo").Notifications.Single(n => n.Id == 101); }
            // Child 0 of the tile's first child is the coloured strip; its colour shows the read
            // state.
            Color Strip() => Phone.Find<BoxView>("notificationList/1/0/0").BackgroundColor;

            // A tap on the tile itself flips the acknowledgement: the first tap marks it read, the
            // second unread again, and the strip returns to its unread colour.
            Phone.Do("tap notificationList/1");
            Assert.True(Assigned().IsAcknowledged);
            Phone.Do("tap notificationList/1");
            Assert.False(Assigned().IsAcknowledged);
            Assert.Equal(Color.FromHex("#513E81"), Strip());

            // A tap on the tile's content opens the detail page, which acknowledges the
            // notification. Mark unread then returns to the main page. The server, the strip and
            // the tile's own model must all show it unread again.
            Phone.Do("tap notificationList/1/0/1");
            Assert.Equal("New project PRJ-0002: Mobile App Rollout", Phone.Find<Label>("subject").Text);
            Assert.True(Assigned().IsAcknowledged);
            Phone.Do("tap markUnreadBtn");
            Assert.IsType<PhoneMainPage>(CurrentPage);
            Assert.False(Assigned().IsAcknowledged);
            Assert.Equal(Color.FromHex("#513E81"), Strip());
            Assert.False(Phone.Find<NotificationGridTemplateContainer>("notificationList/1").Notification.IsAcknowledged);
        }

        [Fact]
        public void The_sidebar_switches_environments_reconnects_an_expired_one_and_logs_out()
        {
            LogInPhone();
            Phone.Do("tap sidebarBtn");
            // Logging out and connecting a second environment leaves two saved environments;
            // envContainer/0 switches back to demo.
            Phone.Do("tap logOutBtn");
            Assert.IsType<LoginPage>(CurrentPage);
            Phone.Do("tap newConnectionBtn");
            Phone.Do("type envEntry acme");
            Phone.Do("type emailEntry worker@acme.example");
            Phone.Do("type passwordEntry password1");
            Phone.Do("tap loginBtn");
            Phone.Do("tap 2");
            Phone.Do("tap sidebarBtn");
            Phone.Do("tap envContainer/0");
            Assert.Equal("demo", SxAppConfig.ActiveUser.Environment);
            Assert.IsType<PhoneMainPage>(CurrentPage);

            // The app is stopped before the edit so the expiry written to the database is what the
            // next start reads.
            Stop();
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                var acme = db.Table<UserModel>().Single(u => u.Environment == "acme");
                // An expiry of today already counts as expired.
                acme.TokenExpirationDate = DateTime.Today;
                db.Update(acme);
            }
            Start("phone");
            // After a restart the app shows the saved environments first; this picks the first
            // one.
            Phone.Do("tap envContent/0/0/0");
            Phone.Do("tap sidebarBtn");
            // The expired environment opens the login form with the session expired message
            // instead of switching. Once the password is entered, acme is active and the sidebar
            // no longer shows the expired colour.
            Assert.Contains("Session expired", Phone.Do("tap envContainer/1"));
            Phone.Do("type passwordEntry password1");
            Phone.Do("tap loginBtn");
            var sidebar = Phone.Do("tap sidebarBtn");
            Assert.Equal("acme", SxAppConfig.ActiveUser.Environment);
            Assert.DoesNotContain("bg=#FFF10000", sidebar);
        }

        [Fact]
        public void An_expired_token_opens_one_reconnect_form_when_the_dashboard_shows_again()
        {
            LogInPhone();
            // Tokens expire both on the server and in the active user, so the dashboard sees the
            // expiry when it appears again.
            Store.ExpireTokens();
            SxAppConfig.ActiveUser.TokenExpirationDate = DateTime.Today; // the day it runs out
            Phone.Do("tap sidebarBtn");
            Phone.Do("tap logOutBtn");

            // Going back from the logout page shows the dashboard again, which opens the reconnect
            // form.
            Assert.Contains("loginBtn  SfButton  \"RECONNECT\"", Phone.Do("back"));
            var pages = ((NavigationPage)Phone.App.MainPage).NavigationStack.Select(p => p.GetType());
            // Exactly three pages: the reconnect form is pushed once, not once per appearance.
            Assert.Equal(new[] { typeof(LoginPage), typeof(PhoneMainPage), typeof(LoginPage) }, pages);
        }

        [Fact]
        public void Volume_and_mute_are_stored_and_restored_on_the_next_start()
        {
            LogInPhone();
            Phone.Do("tap sidebarBtn");
            Phone.Do("pick redSlider 0.8");
            // Setting the volume and then tapping the icon mutes. Leaving for the layout editor
            // and coming back shows the main page again, and the muted glyph must survive that.
            Phone.Do("tap AudioIcon");
            Phone.Do("tap editLayoutBtn");
            Phone.Do("back");
            Phone.Do("tap sidebarBtn");
            Assert.Equal("\ue811", Phone.Find<Label>("AudioIcon").Text);

            Stop();
            Start("phone");
            Phone.Do("tap envContent/0/0/0");
            Phone.Do("tap sidebarBtn");
            // Volume and mute come back from the stored settings after a restart.
            Assert.Equal(0.8, Phone.Find<Slider>("redSlider").Value);
            Assert.Equal("\ue811", Phone.Find<Label>("AudioIcon").Text);

            // Settings without layouts: the new default layout becomes the settings' layout.
            Stop();
            // All layouts are deleted while the app is down, so the next start must create a
            // default layout and point the existing settings row at it.
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                db.DeleteAll<LayoutModel>();
            Start("phone");
            Phone.Do("tap envContent/0/0/0");
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                Assert.Equal(db.Table<LayoutModel>().Single().Id, db.Table<AppSettingsModel>().Single().LayoutId);
            Assert.IsType<PhoneMainPage>(CurrentPage);
        }

        [Fact]
        public void The_settings_page_activates_and_resets_the_layout_and_toggles_auto_check_in_and_location()
        {
            LogInPhone();
            Phone.Do("tap sidebarBtn");
            Phone.Do("tap editLayoutBtn");
            // Turns the projects column off, automatic check-in on and the location permission
            // off, then applies.
            Phone.Do("tap projectsSwitch");
            Phone.Do("tap gpsSwitch");
            Phone.Do("tap locationSwitch");
            Phone.Do("tap applyBtn");

            Assert.DoesNotContain("projectsTab", Phone.Find<SfTabView>("tabView").Items.Select(i => i.Title));
            // With projects gone, the right arrow from check in/out lands on the time sheets
            // column, which shows its left arrow.
            Assert.Contains("leftArrowTimeSHeets  Button", Phone.Do("tap rightArrowCheckInOut"));
            // The GPS switch is stored on the server worker; the location switch is stored in the
            // saved user row as false.
            Assert.True(Wendy.IsAutoCheckIn);
            Assert.False(SavedUser("demo").IsPermissionLocation);

            Phone.Do("tap sidebarBtn");
            Phone.Do("tap editLayoutBtn");
            Assert.Contains("gpsSwitch  SfSwitch  on", Phone.Screen());
            // Reset restores the default layout. Toggling location again clears the saved
            // permission to null, so the popup asks once more.
            Phone.Do("tap resetBtn");
            Phone.Do("tap locationSwitch");
            Assert.Contains("\"AGREE\"", Phone.Do("tap applyBtn"));
            Assert.Null(SavedUser("demo").IsPermissionLocation);
            while (Phone.Screen().Contains("\"AGREE\"")) // dashboards of earlier tests, alive while their hub reconnects, ask too
                Phone.Do("tap 2");
            Assert.Contains("projectsTab", Phone.Find<SfTabView>("tabView").Items.Select(i => i.Title));
        }

        [Fact]
        public void On_android_the_hub_pushes_reload_the_notifications_and_projects_with_a_sound()
        {
            LogInPhone();
            Phone.Do("pick tabView notificationsTab");
            // Waits up to about five seconds for the hub to register the device; a push sent
            // earlier would reach no connection.
            for (var i = 0; i < 50 && Wendy.DeviceConnections.Count == 0; i++)
                Thread.Sleep(100);
            Assert.NotEmpty(Wendy.DeviceConnections);

            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured to see the sound line, and the original writer is
            // restored in finally so a failed wait does not leave the console redirected.
            Console.SetOut(output);
            try
            {
                Store.AddNotification("demo", Wendy.Id, "Safety briefing at noon", "Be there");
                WaitFor("Safety briefing at noon");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("audio: play", output.ToString());

            Phone.Do("pick tabView projectsTab");
            Phone.Do("tap teamTab");
            // The manager renames project 4; the push must reload the team tab open on the
            // worker's screen.
            Store.UpdateProject(As("manager@demo.example"), new Wire.ProjectSubmitModel { Id = 4, ClientId = 3, Name = "Yearly Audit", Enabled = 1 });
            Assert.Contains("\"PRJ-0004: Yearly Audit\"", WaitFor("Yearly Audit"));
        }

        [Fact]
        public void On_ios_the_background_worker_posts_the_position()
        {
            // Sets a fixed position for the login flow to report. It is cleared in finally so
            // later tests start without it.
            Xamarin.Essentials.Geolocation.Fix = new Xamarin.Essentials.Location(45.4216, -75.6970);
            try
            {
                LogInPhone(Device.iOS);
            }
            finally
            {
                Xamarin.Essentials.Geolocation.Fix = null;
            }

            // Logging in on iOS must have posted exactly this position to the worker's GPS log.
            Assert.Contains(Wendy.GpsLog, g => g.Latitude == 45.4216 && g.Longitude == -75.6970);
        }
    }
}
