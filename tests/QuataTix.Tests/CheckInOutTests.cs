using System;
using System.Linq;
using System.Threading;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Server;
using QuataTix.Views.Tablet;
using SQLite;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xunit;
using Label = Xamarin.Forms.Label;

namespace QuataTix.Tests
{
    public class CheckInOutTests : AppTest
    {
        /// <summary>
        /// Read once for the class, so every date compared below uses the same day.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        // Logs in on the tablet, answers the location prompt (AGREE is its child 2, DISAGREE 3) and turns the tablet
        // to the portrait dashboard, whose first tab holds the check in/out column.
        void OpenColumn(string answer = "2")
        {
            LogIn();
            Phone.Do("tap " + answer);
            Phone.Do("rotate");
        }

        void Seed(Action<Tenant> change)
        {
            lock (Store.Sync)
                change(Store.GetTenant("demo"));
        }

        static void AddSheet(Tenant demo, DateTime date, TimeSpan? started, TimeSpan? finished, int statusId = 1)
        {
            // Worker 1 keeps at most one sheet per date; TodaysSheet uses SingleOrDefault, which
            // would throw on two.
            demo.TimeSheets.RemoveAll(s => s.WorkerId == 1 && s.Date == date);
            demo.TimeSheets.Add(new TimeSheet { Id = demo.NextId(), WorkerId = 1, Date = date, Started = started, Finished = finished, StatusId = statusId });
        }

        static void AddCheckIn(Tenant demo, int locationId)
        {
            // Time is DateTime.Now, so the column treats the record as today's check-in.
            demo.Checks.Add(new CheckRecord { Id = demo.NextId(), WorkerId = 1, Time = DateTime.Now, Type = "in", SourceIp = "192.0.2.9", SourceApp = "mobile", LocationId = locationId });
        }

        CheckRecord[] Checks()
        {
            lock (Store.Sync)
                return Store.GetTenant("demo").Checks.Where(c => c.WorkerId == 1).ToArray();
        }

        /// <summary>
        /// Takes only worker 1's sheets from the store; the result is null while today has none.
        /// </summary>
        TimeSheet TodaysSheet()
        {
            lock (Store.Sync)
                return Store.TimeSheetsOf("demo", 1).SingleOrDefault(s => s.Date == Today);
        }

        T Find<T>(string path) where T : Element => Phone.Find<T>(path);

        /// <summary>
        /// Colours come from the running app's resources, so the test compares against whatever the
        /// app defines.
        /// </summary>
        static Color Resource(string key) => (Color)Application.Current.Resources[key];

        [Fact]
        public void The_column_shows_today_and_the_arrows_step_to_earlier_days_read_only_and_back()
        {
            var yesterday = Today.AddDays(-1);
            Seed(demo =>
            {
                // Yesterday runs from 08:00 to 16:30, which gives the Time Duration of 08:30:00
                // checked after stepping back; today has a start only.
                AddSheet(demo, yesterday, new TimeSpan(8, 0, 0), new TimeSpan(16, 30, 0), statusId: 3);
                AddSheet(demo, Today, new TimeSpan(8, 15, 0), null);
                // Location 2 is the home button, which must show green.
                AddCheckIn(demo, 2);
            });
            OpenColumn();

            Assert.Equal(Today.DayOfWeek.ToString(), Find<Label>("weekDayLabel").Text);
            Assert.Equal(Today.ToString("MMMM d, yyyy"), Find<Label>("dateLabel").Text);
            var clock = Find<Label>("timeLabel").Text;
            // The clock must read within the last five seconds; after sleeping just over a second
            // its text must differ, so it ticks at least once a second.
            Assert.InRange(DateTime.Parse(clock), DateTime.Now.AddSeconds(-5), DateTime.Now);
            Thread.Sleep(1100);
            Assert.NotEqual(clock, Find<Label>("timeLabel").Text);
            var screen = Phone.Screen();
            // Today is the last reachable day, so the right arrow is disabled; with no finish yet,
            // no accounted time is shown.
            Assert.Contains("rightArrrowDate  SfButton  \"\\ue817\"  disabled", screen);
            Assert.Contains("checkInBtn  SfButton  \"CHECKED IN\"  disabled", screen);
            Assert.Contains("checkInTime  TimePicker  08:15", screen);
            Assert.True(Find<SfButton>("checkOutBtn").IsEnabled);
            Assert.DoesNotContain("accountedTimeLabel", screen);
            Assert.Equal(Resource("formFieldGreen"), Find<SfButton>("locationHomeBtn").BackgroundColor);

            // Stepping back shows yesterday read-only: the live clock is gone, both buttons keep
            // their plain captions but are disabled, and neither time picker can be changed.
            screen = Phone.Do("tap leftArrrowDate");
            Assert.Equal(yesterday.ToString("MMMM d, yyyy"), Find<Label>("dateLabel").Text);
            Assert.DoesNotContain("timeLabel", screen);
            Assert.Contains("checkInBtn  SfButton  \"CHECK IN\"  disabled", screen);
            Assert.Contains("checkOutBtn  SfButton  \"CHECK OUT\"  disabled", screen);
            Assert.Equal(Color.White, Find<SfButton>("checkInBtn").BackgroundColor);
            Assert.Contains("locationOfficeBtn  SfButton  \"Office\"  disabled", screen);
            Assert.Contains("checkInTime  TimePicker  08:00  disabled", screen);
            Assert.Contains("checkOutTime  TimePicker  16:30  disabled", screen);
            Assert.Contains("accountedTimeLabel  Label  \"Time Duration: 08:30:00\"", screen);

            // Stepping forward restores today's state.
            screen = Phone.Do("tap rightArrrowDate");
            Assert.Equal(Today.ToString("MMMM d, yyyy"), Find<Label>("dateLabel").Text);
            Assert.Contains("checkInBtn  SfButton  \"CHECKED IN\"  disabled", screen);
            Assert.Contains("rightArrrowDate  SfButton  \"\\ue817\"  disabled", screen);
        }

        /// <summary>
        /// Agreeing (2) and disagreeing (3) must both be stored, in both of the user row's location
        /// flags.
        /// </summary>
        [Theory]
        [InlineData("2", true)]
        [InlineData("3", false)]
        public void The_location_prompt_shows_while_unknown_and_stores_the_answer(string button, bool granted)
        {
            LogIn();
            Assert.Contains("\"OBROLOR collects location data", Phone.Screen());
            var screen = Phone.Do("tap " + button);

            Assert.DoesNotContain("OBROLOR collects location data", screen);
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                var user = db.Table<UserModel>().Single();
                Assert.Equal(granted, user.IsPermissionLocation);
                Assert.Equal(granted, user.IsPermissionLocationAlways);
            }
            // Stop leaves this test's database folder in place, and after logging in again the
            // prompt must not return.
            Stop();
            LogIn();
            Assert.DoesNotContain("OBROLOR collects location data", Phone.Screen());
        }

        /// <summary>
        /// The position is set after the prompt has been answered; only the agreeing answer sends
        /// it, while the other posts 0, 0.
        /// </summary>
        [Theory]
        [InlineData("2", 45.5017, -73.5673)]
        [InlineData("3", 0, 0)]
        public void Check_in_posts_the_location_ip_and_permitted_position_and_starts_the_days_sheet(string answer, double latitude, double longitude)
        {
            OpenColumn(answer);
            Phone.Do("location 45.5017 -73.5673");
            // The client button selects location 3, which the posted check-in must carry.
            Phone.Do("tap locationClientBtn");
            Assert.Contains("\"Are you sure that you want to CHECK IN\"", Phone.Do("tap checkInBtn"));
            var screen = Phone.Do("tap 2");

            var check = Checks().Single();
            Assert.Equal(("in", 3, "mobile", latitude, longitude), (check.Type, check.LocationId, check.SourceApp, check.Latitude, check.Longitude));
            // The source IP is either a dotted IPv4 address or the word "blocked".
            Assert.Matches(@"^(\d+\.\d+\.\d+\.\d+|blocked)$", check.SourceIp);
            var sheet = TodaysSheet();
            // The sheet's start must equal the check-in's time of day, within a minute either way.
            Assert.InRange(check.Time.TimeOfDay - sheet.Started.Value, TimeSpan.FromMinutes(-1), TimeSpan.FromMinutes(1));
            Assert.Null(sheet.Finished);
            Assert.Contains("checkInBtn  SfButton  \"CHECKED IN\"  disabled", screen);
            // Turning back to landscape shows today's date in the "MMM dd, yyyy, ddd" form,
            // upper-cased.
            Assert.Contains(Today.ToString("MMM dd, yyyy, ddd").ToUpper(), Phone.Do("rotate"));
        }

        [Fact]
        public void Check_in_fills_the_start_of_an_existing_sheet_of_the_day()
        {
            // Today's sheet has a finish but no start; checking in fills only the start and leaves
            // the 23:59 finish alone.
            Seed(demo => AddSheet(demo, Today, null, new TimeSpan(23, 59, 0)));
            OpenColumn();
            Phone.Do("tap locationOfficeBtn");
            Phone.Do("tap checkInBtn");
            Phone.Do("tap 2");

            var sheet = TodaysSheet();
            Assert.InRange(Checks().Single().Time.TimeOfDay - sheet.Started.Value, TimeSpan.FromMinutes(-1), TimeSpan.FromMinutes(1));
            Assert.Equal(new TimeSpan(23, 59, 0), sheet.Finished);
        }

        [Fact]
        public void Changing_the_location_after_checking_in_asks_and_updates_the_check_in()
        {
            // A check-in at location 1 is seeded; the home button is location 2, so tapping it
            // asks before changing anything.
            Seed(demo => AddCheckIn(demo, 1));
            OpenColumn();

            Assert.Contains("\"Are you sure that you want to change location?\"", Phone.Do("tap locationHomeBtn"));
            // Declining leaves the location unchanged; confirming moves the existing check-in to 2
            // rather than adding a record, as Single shows.
            Phone.Do("tap 3");
            Assert.Equal(1, Checks().Single().LocationId);

            Phone.Do("tap locationHomeBtn");
            Phone.Do("tap 2");
            Assert.Equal(2, Checks().Single().LocationId);
            Assert.Equal(Resource("formFieldGreen"), Find<SfButton>("locationHomeBtn").BackgroundColor);
            Assert.Equal(Color.White, Find<SfButton>("locationOfficeBtn").BackgroundColor);
        }

        [Fact]
        public void Check_out_posts_the_check_out_and_the_sheet_gets_its_finish_and_accounted_time()
        {
            // The sheet starts at midnight, so the accounted time equals the finish time, which is
            // why the expected label uses sheet.Finished directly; a finish of 14:05:00, for
            // example, gives "Time Duration: 14:05:00".
            Seed(demo =>
            {
                AddCheckIn(demo, 1);
                AddSheet(demo, Today, TimeSpan.Zero, null);
            });
            OpenColumn();
            Assert.Contains("\"Are you sure that you want to CHECK OUT\"", Phone.Do("tap checkOutBtn"));
            var screen = Phone.Do("tap 2");

            var checkOut = Checks().Single(c => c.Type == "out");
            var sheet = TodaysSheet();
            Assert.InRange(checkOut.Time.TimeOfDay - sheet.Finished.Value, TimeSpan.FromMinutes(-1), TimeSpan.FromMinutes(1));
            Assert.Contains("checkOutBtn  SfButton  \"CHECKED OUT\"  disabled", screen);
            Assert.Contains("accountedTimeLabel  Label  \"Time Duration: " + sheet.Finished.Value + "\"", screen);
        }

        [Fact]
        public void Editing_the_times_creates_then_updates_the_days_sheet()
        {
            // With no sheet for today, picking a start time alone creates one with no finish.
            OpenColumn();
            Phone.Do("pick checkInTime 07:45");
            Assert.Equal((new TimeSpan(7, 45, 0), (TimeSpan?)null), (TodaysSheet().Started.Value, TodaysSheet().Finished));

            // 07:45 to 16:00 gives the Time Duration of 08:15:00.
            var screen = Phone.Do("pick checkOutTime 16:00");
            Assert.Equal((new TimeSpan(7, 45, 0), new TimeSpan(16, 0, 0)), (TodaysSheet().Started.Value, TodaysSheet().Finished.Value));
            Assert.Contains("accountedTimeLabel  Label  \"Time Duration: 08:15:00\"", screen);

            // Two refreshes at once (closing the phone's form sends two) fill the pickers without saving them.
            Phone.Ui.Invoke(() =>
            {
                MessagingCenter.Send((TabletMainPage)CurrentPage, "get check in-out");
                MessagingCenter.Send((TabletMainPage)CurrentPage, "get check in-out");
            });
            // Waits up to 15 seconds for the UI thread to finish both refreshes; afterwards the
            // picker must still show the saved 07:45 and no error may be set.
            Phone.Ui.WaitIdle(TimeSpan.FromSeconds(15));
            Assert.Contains("checkInTime  TimePicker  07:45", Phone.Screen());
            Assert.Null(Find<Label>("errorMsg").Text);
            // A later start change updates only the start, so the refreshes left the saved finish
            // as it was.
            Phone.Do("pick checkInTime 08:00");
            Assert.Equal((new TimeSpan(8, 0, 0), new TimeSpan(16, 0, 0)), (TodaysSheet().Started.Value, TodaysSheet().Finished.Value));
            Assert.Contains(Today.ToString("MMM dd, yyyy, ddd").ToUpper(), Phone.Do("rotate"));
        }

        [Fact]
        public void A_finish_before_the_start_is_refused_and_the_pickers_show_the_saved_times()
        {
            // 06:00 is before the 09:00 start, so the change is refused: the store keeps 17:00 and
            // the picker returns to it.
            Seed(demo => AddSheet(demo, Today, new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0)));
            OpenColumn();
            var screen = Phone.Do("pick checkOutTime 06:00");

            Assert.Equal("The finish time must be after the start time", Find<Label>("errorMsg").Text);
            Assert.Equal(new TimeSpan(17, 0, 0), TodaysSheet().Finished);
            Assert.Contains("checkOutTime  TimePicker  17:00", screen);
        }

        [Fact]
        public void Checking_in_without_a_location_or_out_before_checking_in_shows_the_error()
        {
            OpenColumn();
            // With no location chosen, checking in shows the error and opens no confirmation
            // dialog.
            var screen = Phone.Do("tap checkInBtn");
            Assert.Equal("Please select your current location", Find<Label>("errorMsg").Text);
            Assert.DoesNotContain("Are you sure", screen);

            // Checking out with no check-in today ends in its error, and nothing is posted.
            Phone.Do("tap checkOutBtn");
            Phone.Do("tap 2");
            Phone.Do("tap 3");
            Assert.Equal("You have not checked in today", Find<Label>("errorMsg").Text);
            Assert.Empty(Checks());
        }

        [Fact]
        public void The_phone_on_iOS_posts_its_position_to_workers_gps()
        {
            // On an iOS phone the position is set before logging in, and the log-in alone adds
            // exactly one GPS log entry, marked as not manual.
            Start("phone", Device.iOS);
            Phone.Do("location 45.4216 -75.697");
            Phone.Do("type envEntry demo");
            Phone.Do("type emailEntry worker@demo.example");
            Phone.Do("type passwordEntry password1");
            Phone.Do("tap loginBtn");

            var gps = Store.FindWorker("demo", "worker@demo.example").GpsLog.Single();
            Assert.Equal((45.4216, -75.697, false), (gps.Latitude, gps.Longitude, gps.IsManual));
        }
    }
}
