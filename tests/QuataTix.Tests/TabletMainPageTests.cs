/*
 * Exercises the tablet dashboard, covering: the default layout and switching between landscape and
 * portrait; the floating action menu and its popups; switching, reconnecting and logging out
 * environments from the sidebar; sound volume and mute, across a restart; token refresh on each
 * appearance; the layout editor's column rules; and sound when dashboards stack. The static
 * helpers open a new SQLite connection per call to read what the app has saved. Printed captures
 * console output around an action. Notify adds a notification in the Store and waits for the hub
 * push to show it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Views;
using QuataTix.Views.Tablet;
using Rg.Plugins.Popup.Services;
using SQLite;
using Syncfusion.SfNavigationDrawer.XForms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xunit;

namespace QuataTix.Tests
{
    public class TabletMainPageTests : AppTest
    {
        static AppSettingsModel Settings()
        {
            // Single assumes exactly one settings row and throws if there are none or several.
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                return db.Table<AppSettingsModel>().Single();
        }

        static LayoutModel[] Layouts()
        {
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                return db.Table<LayoutModel>().ToArray();
        }

        static UserModel SavedUser(string email)
        {
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                return db.Table<UserModel>().Single(u => u.Email == email);
        }

        // The check-in/out tab asks once per user for the location permission (an SfPopupLayout over the page).
        void AgreeToLocation()
        {
            // Taps only when a popup is showing, so a login where location was already answered
            // goes straight on.
            if (SfPopupLayout.Shown.Any())
                Phone.Do("tap 2");
        }

        TabletMainPage LogInToDashboard()
        {
            LogIn();
            AgreeToLocation();
            // Fails the test unless login lands on the tablet dashboard, and returns it.
            return Assert.IsType<TabletMainPage>(CurrentPage);
        }

        // What the app prints (the audio stand-in's "audio: play" lines) while the commands run.
        string Printed(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so an assertion inside the action cannot leave the console
                // redirected.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        // A notification for Wendy: the hub pushes "SyncNotifications"; waits until the dashboard lists it.
        void Notify(string subject)
        {
            // Worker 1 is the one logged in; the subject doubles as the body.
            Store.AddNotification("demo", 1, subject, subject);
            var watch = Stopwatch.StartNew();
            // Each round waits at most a second for the UI to idle, up to 15 seconds in all. On
            // timeout the assertion below reports the missing subject.
            while (!Phone.Screen().Contains(subject) && watch.Elapsed < TimeSpan.FromSeconds(15))
                Phone.Ui.WaitIdle(TimeSpan.FromSeconds(1));
            Assert.Contains(subject, Phone.Screen());
        }

        /// <summary>
        /// Column and Span read the Grid attached properties of the named view.
        /// </summary>
        int Column(string name) => Grid.GetColumn(Phone.Find(name));

        int Span(string name) => Grid.GetColumnSpan(Phone.Find(name));

        bool Visible(string name) => Phone.Find<VisualElement>(name).IsVisible;

        string[] Tabs() => Phone.Find<SfTabView>("tabView").Items.Select(i => i.Title).ToArray();

        [Fact]
        public void First_start_creates_the_default_layout_and_rotating_switches_the_dashboards()
        {
            LogInToDashboard();

            var layout = Layouts().Single();
            Assert.Equal("Default Layout", layout.Name);
            Assert.Equal(layout.Id, Settings().LayoutId);
            Assert.Equal(layout.Id, Settings().DefaultLayoutId);
            Assert.True(Visible("landscapeLayout"));
            Assert.False(Visible("portraitLayout"));
            // In landscape the four list columns sit in grid columns 1 to 4, in this order.
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { "landscapeProjectsListContainer", "timeSheetsListContainer", "notificationsListContainer", "expensesListContainer" }.Select(Column));
            Assert.True(Visible("floatingActionBtn"));
            Assert.Equal(0.962, AbsoluteLayout.GetLayoutBounds(Phone.Find("createNewProjectBtn")).X);

            // Rotating hides the landscape grid and shows the portrait tabs. The action button is
            // hidden while the check-in tab is selected, and its X position changes from 0.962 to
            // 0.956.
            Phone.Do("rotate");
            Assert.False(Visible("landscapeLayout"));
            Assert.True(Visible("portraitLayout"));
            Assert.Equal(new[] { "checkInOutTab", "projectsTab", "timesheetsTab", "notificationsTab", "expensesTab" }, Tabs());
            Assert.False(Visible("floatingActionBtn")); // the check-in/out tab shows first
            Assert.Equal(0.956, AbsoluteLayout.GetLayoutBounds(Phone.Find("createNewProjectBtn")).X);
            Phone.Do("pick tabView projectsTab");
            Assert.True(Visible("floatingActionBtn"));

            // Selecting the check-in tab before rotating back shows that landscape brings the
            // button back whatever tab portrait last showed.
            Phone.Do("pick tabView checkInOutTab");
            Phone.Do("rotate");
            Assert.True(Visible("landscapeLayout"));
            Assert.True(Visible("floatingActionBtn"));
            Assert.Equal(0.962, AbsoluteLayout.GetLayoutBounds(Phone.Find("createNewProjectBtn")).X);

            // Settings without layouts: the new default layout becomes the settings' layout.
            Stop();
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                db.DeleteAll<LayoutModel>();
            Start();
            Phone.Do("tap envContent/0/0/0");
            Assert.Equal(Layouts().Single().Id, Settings().LayoutId);
            Assert.Equal(Layouts().Single().Id, Settings().DefaultLayoutId);
        }

        [Fact]
        public void The_action_menu_opens_closes_on_the_background_and_each_button_opens_its_popup()
        {
            LogInToDashboard();

            Phone.Do("tap floatingActionBtn");
            Assert.True(Visible("fabBg"));
            Assert.True(Visible("createNewExpenseBtn"));
            Phone.Do("tap fabBg");
            Assert.False(Visible("fabBg"));
            Assert.False(Visible("createNewExpenseBtn"));

            // Each menu button opens one popup of its own type. The close icon empties the popup
            // stack and also hides the menu background.
            foreach (var (button, popup) in new[] { ("createNewProjectBtn", typeof(ProjectPopupView)), ("createNewTimeSheetBtn", typeof(TimeSheetSummaryPopupView)),
                ("createNewTimeSheetRecordBtn", typeof(TimeSheetRecordPopupView)), ("createNewExpenseBtn", typeof(ExpensePopupView)) })
            {
                Phone.Do("tap floatingActionBtn");
                Phone.Do("tap " + button);
                Assert.IsType(popup, PopupNavigation.Instance.PopupStack.Single());
                Phone.Do("tap xIcon");
                Assert.Empty(PopupNavigation.Instance.PopupStack);
                Assert.False(Visible("fabBg"));
            }
        }

        [Fact]
        public void The_sidebar_lists_the_environments_switches_to_a_valid_one_reconnects_an_expired_one_and_logs_out()
        {
            LogInToDashboard();
            Phone.Do("tap sidebarBtn");
            Assert.True(Phone.Find<SfNavigationDrawer>("sidebar").IsOpen);
            Phone.Do("tap logOutBtn");
            Assert.IsType<LoginPage>(CurrentPage);
            Phone.Do("tap newConnectionBtn");
            Phone.Do("type envEntry acme");
            Phone.Do("type emailEntry worker@acme.example");
            Phone.Do("type passwordEntry password1");
            Phone.Do("tap loginBtn");
            AgreeToLocation();

            Assert.IsType<TabletMainPage>(CurrentPage);
            var screen = Phone.Do("tap sidebarBtn");
            // The second connection, acme, is active and has its own background colour; demo's
            // user is still listed.
            Assert.Contains("envContainer/0  EnvironmentFrameTemplateContainer  [tap]  bg=#FFFFFFFF", screen);
            Assert.Contains("envContainer/1  EnvironmentFrameTemplateContainer  [tap]  bg=#FF39B022", screen); // the active one
            Assert.Contains("\"worker@demo.example\"", screen);

            var expired = SavedUser("worker@acme.example");
            // acme's token is expired in the database while the app runs; switching to demo is
            // still allowed.
            expired.TokenExpirationDate = DateTime.Today;
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                db.Update(expired);
            Phone.Do("tap envContainer/0");
            Assert.IsType<TabletMainPage>(CurrentPage);
            Assert.Equal("worker@demo.example", SxAppConfig.ActiveUser.Email);
            Assert.Contains("\"PRJ-0001: Website Redesign\"", Phone.Screen());

            screen = Phone.Do("tap sidebarBtn");
            Assert.Contains("envContainer/0  EnvironmentFrameTemplateContainer  [tap]  bg=#FF39B022", screen);
            // After switching, demo has the active colour and acme shows the expired one. Tapping
            // acme opens the reconnect form instead of switching.
            Assert.Contains("envContainer/1  EnvironmentFrameTemplateContainer  [tap]  bg=#FFF10000", screen); // expired
            screen = Phone.Do("tap envContainer/1");
            Assert.Contains("\"Session expired. Please log in again.\"", screen);
            Assert.Contains("loginBtn  SfButton  \"RECONNECT\"", screen);
        }

        [Fact]
        public void Mute_and_volume_change_the_icon_are_stored_come_back_and_a_notification_plays_unless_muted()
        {
            LogInToDashboard();
            Phone.Do("tap sidebarBtn");

            // Moving the slider plays at the new volume, changes the icon and saves soundVolume. A
            // later notification plays at that stored volume.
            Assert.Contains("audio: play (volume 0.8)", Printed(() => Phone.Do("pick redSlider 0.8")));
            Assert.Equal("\ue812", Phone.Find<Label>("AudioIcon").Text);
            Assert.Equal(0.8, Settings().soundVolume);
            Assert.Contains("audio: play (volume 0.8)", Printed(() => Notify("First news")));

            // Muting swaps the icon and saves soundMute; notifications then play nothing.
            Phone.Do("tap AudioIcon");
            Assert.Equal("\ue811", Phone.Find<Label>("AudioIcon").Text);
            Assert.True(Settings().soundMute);
            Assert.DoesNotContain("audio: play", Printed(() => Notify("Quiet news")));

            // After a restart, mute and volume come back and notifications stay silent.
            Stop();
            Start();
            Phone.Do("tap envContent/0/0/0");
            Phone.Do("tap sidebarBtn");
            Assert.Equal("\ue811", Phone.Find<Label>("AudioIcon").Text);
            Assert.Equal(0.8, Phone.Find<Slider>("redSlider").Value);
            Assert.DoesNotContain("audio: play", Printed(() => Notify("Still quiet")));
        }

        [Fact]
        public void Each_appearance_refreshes_the_token_and_an_expired_token_opens_the_reconnect_form()
        {
            LogInToDashboard();
            var first = SavedUser("worker@demo.example").Token;
            Phone.Do("tap sidebarBtn");
            Phone.Do("tap logOutBtn");
            // Going back from the logout page shows the dashboard again. That appearance fetches a
            // new token, saves it to the user row and puts it on the active user.
            Phone.Do("back");

            Assert.IsType<TabletMainPage>(CurrentPage);
            var second = SavedUser("worker@demo.example").Token;
            Assert.NotEqual(first, second);
            Assert.Equal(second, SxAppConfig.ActiveUser.Token);

            // Expiring the token on the server and locally makes the next appearance open the
            // reconnect form.
            Store.ExpireTokens();
            SxAppConfig.ActiveUser.TokenExpirationDate = DateTime.Today; // the day it runs out
            Phone.Do("tap logOutBtn"); // the sidebar is still open
            var screen = Phone.Do("back");

            Assert.Contains("loginBtn  SfButton  \"RECONNECT\"", screen);
            var pages = ((NavigationPage)Phone.App.MainPage).NavigationStack.Select(p => p.GetType());
            Assert.Equal(new[] { typeof(LoginPage), typeof(TabletMainPage), typeof(LoginPage) }, pages); // one reconnect form
        }

        [Fact]
        public void A_new_layout_is_saved_and_activated_then_edited_and_deleted_and_the_dashboard_follows()
        {
            LogInToDashboard();
            Phone.Do("tap sidebarBtn");
            Phone.Do("tap editLayoutBtn");
            Phone.Do("tap newLayoutBtn");
            Phone.Do("type layoutNameEntry Wide");
            // Calendar off frees a column and projects' plus button takes it back. Projects then
            // spans columns 1 and 2, timesheets and notifications shift one column right, and
            // expenses has no column left.
            Phone.Do("tap calendarSwitch");
            Phone.Do("tap projectsPlusBtn");
            // Saving stores the new layout, makes it active, closes the editor popup and re-lays
            // out the dashboard.
            Phone.Do("tap saveBtn");

            var wide = Layouts().Single(l => l.Name == "Wide");
            Assert.Equal(wide.Id, Settings().LayoutId);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Equal((1, 2), (Column("landscapeProjectsListContainer"), Span("landscapeProjectsListContainer")));
            Assert.Equal((3, 1), (Column("timeSheetsListContainer"), Span("timeSheetsListContainer")));
            Assert.Equal((4, 1), (Column("notificationsListContainer"), Span("notificationsListContainer")));
            Assert.False(Visible("expensesListContainer"));
            Phone.Do("rotate");
            // Portrait drops the expenses tab to match the layout.
            Assert.Equal(new[] { "checkInOutTab", "projectsTab", "timesheetsTab", "notificationsTab" }, Tabs());
            Phone.Do("rotate");

            Phone.Do("tap sidebarBtn");
            var screen = Phone.Do("tap editLayoutBtn");
            Assert.Contains("selectedLayoutContainer/0/0/1  Label  \"ACTIVE\"", screen);
            Assert.Contains("layoutNameEntry  Entry  \"Wide\"", screen);
            // Narrows projects, turns notifications off, turns calendar back on and widens
            // timesheets. Timesheets then spans columns 2 and 3, and expenses returns at column 4.
            Phone.Do("tap projectsMinusBtn");
            Phone.Do("tap notificationsSwitch");
            Phone.Do("tap calendarSwitch");
            Phone.Do("tap timesheetsPlusBtn");
            Phone.Do("tap saveBtn");

            Assert.Equal((1, 1), (Column("landscapeProjectsListContainer"), Span("landscapeProjectsListContainer")));
            Assert.Equal((2, 2), (Column("timeSheetsListContainer"), Span("timeSheetsListContainer")));
            Assert.False(Visible("notificationsListContainer"));
            Assert.Equal((4, 1), (Column("expensesListContainer"), Span("expensesListContainer")));

            Phone.Do("tap sidebarBtn");
            Phone.Do("tap editLayoutBtn");
            // Deleting the active layout leaves only the default one, which becomes active with
            // the original columns.
            Phone.Do("tap deleteBtn");

            var standard = Layouts().Single();
            Assert.Equal(standard.Id, Settings().LayoutId);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { "landscapeProjectsListContainer", "timeSheetsListContainer", "notificationsListContainer", "expensesListContainer" }.Select(Column));
        }

        [Fact]
        public void The_default_layout_is_read_only_and_marked_active_and_a_layout_needs_exactly_four_columns()
        {
            LogInToDashboard();
            Phone.Do("tap sidebarBtn");
            var screen = Phone.Do("tap editLayoutBtn");
            Assert.Contains("selectedLayoutContainer/0/0/1  Label  \"ACTIVE\"", screen);
            // The default layout's name entry is disabled, it has no component switches, and its
            // delete button is off.
            Assert.Contains("layoutNameEntry  Entry  \"Default Layout\"  placeholder=\"Layout Name\"  disabled", screen);
            Assert.DoesNotContain("projectsSwitch", screen);
            Assert.False(Phone.Find<View>("deleteBtn").IsEnabled);

            Phone.Do("tap newLayoutBtn");
            // A new layout with calendar turned off uses 3 of 4 columns, and save stays disabled
            // until all four are used.
            Phone.Do("tap calendarSwitch");
            Assert.Equal("3/4", Phone.Find<Label>("numColsUsedVal").Text);
            Assert.False(Phone.Find<View>("saveBtn").IsEnabled);
            // Widening projects fills the fourth column. Save turns on and the other plus buttons
            // turn off.
            Phone.Do("tap projectsPlusBtn");
            Assert.True(Phone.Find<View>("saveBtn").IsEnabled);
            Assert.False(Phone.Find<View>("timesheetsPlusBtn").IsEnabled);

            // Turning calendar back on would exceed four columns, so an alert appears. Confirming
            // it leaves the switch off and the count at 4/4.
            Phone.Do("tap calendarSwitch");
            Assert.Equal("Maximum number of columns used. Remove a column to enable another component.", Phone.Alert.Message);
            screen = Phone.Do("yes");
            Assert.Contains("calendarSwitch  SfSwitch  off", screen);
            Assert.Equal("4/4", Phone.Find<Label>("numColsUsedVal").Text);
        }

        [Fact]
        public void Only_the_dashboard_on_top_plays_the_notification_sound()
        {
            LogInToDashboard();
            Phone.Do("tap sidebarBtn");
            Phone.Do("pick redSlider 0.5");
            Phone.Do("tap editLayoutBtn");
            // Saving even the unchanged default layout pushes a new dashboard above the old one.
            Phone.Do("tap saveBtn"); // a new dashboard for the (default) layout
            Phone.Do("tap sidebarBtn");

            // Both dashboards receive the push, but exactly one play line appears: only the top
            // one sounds. Muting it then silences the notification.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(Printed(() => Notify("For the new one")), "audio: play"));
            Phone.Do("tap AudioIcon");
            Assert.DoesNotContain("audio: play", Printed(() => Notify("Muted on the new one")));
        }
    }
}
