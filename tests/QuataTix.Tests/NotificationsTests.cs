/*
 * Checks the tablet dashboard's notification column against the in-process Store. Tests adjust the
 * demo tenant's seeded notifications, open the dashboard, and read the column back through Column.
 * Column flattens the list's children on the UI thread into header strings and tile strings, and
 * reports each tile as read or unread from the colour of its left strip. Other tests cover paging,
 * the read popup, the strip toggle, pushed notifications arriving over the device's hub
 * connection, and a failing gateway. Until polls for work that finishes off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using QuataTix.Assets.UIHelpers;
using QuataTix.Helpers;
using QuataTix.Server;
using QuataTix.Server.Wire;
using QuataTix.Services;
using QuataTix.Views.Tablet;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace QuataTix.Tests
{
    public class NotificationsTests : AppTest
    {
        /// <summary>
        /// Hex of the strip colour on unread tiles; any other colour is reported as read.
        /// </summary>
        const string Unread = "#FF513E81";

        // Logs the worker in on the tablet and answers the location question, so the dashboard is on top.
        void OpenDashboard()
        {
            LogIn();
            Phone.Do("tap 2");
        }

        /// <summary>
        /// Returns the store's own notification object, so changing CreatedAt or reading
        /// IsAcknowledged touches what the server side sees. Single throws if the id is missing.
        /// </summary>
        Notification Seeded(int id) => Store.GetTenant("demo").Notifications.Single(n => n.Id == id);

        /// <summary>
        /// Cached by Column. xUnit creates a new class instance for each test, so the cache never
        /// outlives its test.
        /// </summary>
        StackLayout list;

        // The landscape column (also under a popup): group headers as "[Today]", tiles as "subject: read|unread" (the colour of the strip).
        List<string> Column()
        {
            // Looked up once and then reused, so later calls still find it after a popup has
            // opened over it.
            list = list ?? Phone.Find<StackLayout>("notificationList");
            // Children are read through Phone.Ui.Invoke on the UI thread. A tile's first Grid
            // child holds the strip as its own first child. Any other child is treated as a header
            // Grid whose first child is a Label. Example: a tile whose strip is #FF513E81 gives
            // "subject: unread", and a header Label "Older" gives "[Older]".
            return Phone.Ui.Invoke(() => list.Children.Select(c => c is NotificationGridTemplateContainer tile
                ? tile.Notification.Subject + ": " + (((Grid)tile.Children[0]).Children[0].BackgroundColor.ToHex() == Unread ? "unread" : "read")
                : "[" + ((Label)((Grid)c).Children[0]).Text + "]").ToList());
        }

        [Fact]
        public void The_column_groups_by_day_marks_unread_and_the_tabs_filter()
        {
            // 101 (now) and 102 (today) land under Today, while 103 and 104, at 30 and 40 days
            // back, land under Older.
            Seeded(101).CreatedAt = Store.Now;
            Seeded(102).CreatedAt = Store.Today;
            Seeded(103).CreatedAt = Store.Today.AddDays(-30);
            Seeded(104).CreatedAt = Store.Today.AddDays(-40);
            OpenDashboard();

            Assert.Equal(new[] { "[Today]", "New project PRJ-0002: Mobile App Rollout: unread", "Time Sheet approved: read",
                "[Older]", "Expenses approved: ER-21: unread", "Quote for Fabrikam: read" }, Column());
            Phone.Do("pinch notificationList 0.5");
            AssertFlashesOnTheUiThread((Grid)Phone.Find<NotificationGridTemplateContainer>("notificationList/1").Children[0]); // made this minute
            // The New tab keeps only the unread tiles, each still under its day header.
            Phone.Do("tap notificationsNewTab");
            Assert.Equal(new[] { "[Today]", "New project PRJ-0002: Mobile App Rollout: unread", "[Older]", "Expenses approved: ER-21: unread" }, Column());
            Assert.Contains("notifcalendar  SfCalendar", Phone.Do("tap notificationsDateTab"));
            var from = Store.Today.AddDays(-35).ToString("yyyy-MM-dd");
            // The picked range runs from 35 to 25 days back. It keeps 103 (30 days back) and
            // excludes 104 (40 days back), and picking closes the calendar.
            var screen = Phone.Do("pick notifcalendar " + from + ".." + Store.Today.AddDays(-25).ToString("yyyy-MM-dd"));
            Assert.Equal(new[] { "[Older]", "Expenses approved: ER-21: unread" }, Column());
            Assert.DoesNotContain("notifcalendar", screen);
            Phone.Do("tap notificationsAllTab");
            // The All tab brings back four tiles and two headers.
            Assert.Equal(6, Column().Count);
        }

        [Fact]
        public void Scrolling_to_the_end_loads_the_next_page()
        {
            // Adds 40 notifications for worker 1. With the four seeded ones, the full list is 44
            // tiles.
            for (var i = 0; i < 40; i++)
                Store.AddNotification("demo", 1, "Reminder " + i, "Fill in your time sheet.");
            OpenDashboard();

            // Header strings start with "[", so this counts only tiles; the first page holds 20.
            Assert.Equal(20, Column().Count(line => !line.StartsWith("[")));
            // Scroll events that come while the next page loads fetch it once.
            Phone.Ui.Invoke(() =>
            {
                // Two load requests sent in one UI-thread batch. The count of 40 afterwards shows
                // that only one extra page was fetched.
                MessagingCenter.Send((TabletMainPage)CurrentPage, "load more notifications");
                MessagingCenter.Send((TabletMainPage)CurrentPage, "load more notifications");
            });
            // Waits up to 15 seconds for the page load to finish before counting.
            Phone.Ui.WaitIdle(TimeSpan.FromSeconds(15));
            Assert.Equal(40, Column().Count(line => !line.StartsWith("[")));
            Phone.Do("scroll notificationList");
            var column = Column();
            // The scroll fetches the rest: 40 added plus 4 seeded tiles, with the oldest seeded
            // notification last.
            Assert.Equal(44, column.Count(line => !line.StartsWith("[")));
            Assert.Equal("Quote for Fabrikam: read", column.Last());
        }

        [Fact]
        public void Tapping_a_notification_reads_it_in_the_popup_and_mark_unread_undoes_it()
        {
            OpenDashboard();
            // Finds and caches the list before the popup covers it.
            Column();
            // Index 1 is the first tile, after the Today header. Its child 4 of the inner grid
            // opens the popup.
            var screen = Phone.Do("tap notificationList/1/0/4");

            Assert.Contains("== NotificationsPopupView (popup)", screen);
            Assert.Contains("subject  Label  \"New project PRJ-0002: Mobile App Rollout\"", screen);
            Assert.Contains("message  Label  \"Mark Manager assigned the project PRJ-0002: Mobile App Rollout to you.\"", screen);
            Assert.True(Seeded(101).IsAcknowledged);
            Assert.Equal("New project PRJ-0002: Mobile App Rollout: read", Column()[1]);

            Phone.Do("tap markUnreadBtn");
            // Mark unread closes the popup, clears the acknowledgement in the store and updates
            // the tile's own model, as the next three checks show.
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.False(Seeded(101).IsAcknowledged);
            Assert.Equal("New project PRJ-0002: Mobile App Rollout: unread", Column()[1]);
            Assert.False(Phone.Find<NotificationGridTemplateContainer>("notificationList/1").Notification.IsAcknowledged);
        }

        [Fact]
        public void Tapping_the_left_strip_toggles_read_and_unread()
        {
            OpenDashboard();

            // Child 0 of the tile's grid is the strip. Tapping it toggles the read state without
            // opening a popup.
            Phone.Do("tap notificationList/1/0/0");
            Assert.True(Seeded(101).IsAcknowledged);
            Assert.Equal("New project PRJ-0002: Mobile App Rollout: read", Column()[1]);
            Assert.Empty(PopupNavigation.Instance.PopupStack);

            Phone.Do("tap notificationList/1/0/0");
            Assert.False(Seeded(101).IsAcknowledged);
            Assert.Equal("New project PRJ-0002: Mobile App Rollout: unread", Column()[1]);
        }

        [Fact]
        public void A_pushed_notification_refreshes_the_token_reloads_the_columns_and_plays_the_sound()
        {
            OpenDashboard();
            var worker = Store.FindWorker("demo", "worker@demo.example");
            // Waits until the app has registered exactly one device connection for the worker.
            // Store lists are only read under Store.Sync.
            Until(() => { lock (Store.Sync) return worker.DeviceConnections.Count == 1; });
            lock (Store.Sync)
                Assert.Contains(worker.DeviceConnections[0], Store.GetTenant("demo").HubConnections);
            // Kept to show afterwards that the push made the app refresh its token.
            var token = SxAppConfig.ActiveUser.Token;

            var output = new StringWriter();
            var console = Console.Out;
            // Captured because the notification sound is reported on the console as "audio: play".
            Console.SetOut(output);
            try
            {
                var tenant = Store.GetTenant("demo");
                // Creating a project as the manager, assigned to worker 1, pushes a new
                // notification to the logged-in device.
                Store.CreateProject(new Caller(tenant, Store.FindWorker("demo", "manager@demo.example")),
                    new ProjectSubmitModel { ClientId = 1, Name = "Roof Inspection", AssignedToWorkerId = 1, Enabled = 1 });
                // Polls the dump until the new project tile appears, then lets the UI finish
                // reloading the columns.
                Until(() => Phone.Screen().Contains("\"PRJ-1001: Roof Inspection\""));
                Phone.Ui.WaitIdle(TimeSpan.FromSeconds(15));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal("New project PRJ-1001: Roof Inspection: unread", Column()[1]);
            Assert.Contains("audio: play", output.ToString());
            Assert.NotEqual(token, SxAppConfig.ActiveUser.Token);
        }

        [Fact]
        public void Registering_the_device_behind_a_failing_gateway_returns_its_status()
        {
            OpenDashboard();
            // SubmitConnection is awaited synchronously. Behind the failing gateway its result is
            // the status text "Bad Gateway" rather than an exception.
            BehindFailingGateway(() => Assert.Equal("Bad Gateway",
                new DeviceConnectionService().SubmitConnection(new Models.DeviceConnectionModel { ConnectionId = "device", IsConnected = true }).GetAwaiter().GetResult()));
        }

        [Fact]
        public void Mark_unread_still_works_after_logging_out_and_in_again()
        {
            OpenDashboard();
            Phone.Do("tap sidebarBtn");
            Phone.Do("tap logOutBtn");
            Phone.Do("type envEntry demo");
            Phone.Do("type emailEntry worker@demo.example");
            Phone.Do("type passwordEntry password1");
            Phone.Do("tap loginBtn");

            // After logging out and back in within the same run, the popup's mark unread must
            // still close it and clear the acknowledgement.
            Phone.Do("tap notificationList/1/0/4");
            Phone.Do("tap markUnreadBtn");
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.False(Seeded(101).IsAcknowledged);
        }

        /// <summary>
        /// Checks the condition first, so one that already holds returns at once. Otherwise it
        /// sleeps 50 ms between checks and fails with "timed out" once 15 seconds have passed.
        /// </summary>
        static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
