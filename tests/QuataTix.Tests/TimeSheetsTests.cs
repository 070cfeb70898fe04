/*
 * Tests for the time-sheets column that drive a simulated phone through text commands and then
 * check the server store behind it. Phone.Do takes commands such as "tap", "pick", "type",
 * "scroll", "pinch", "drag" and "press" aimed at named controls or list paths, and returns a
 * screen dump that the asserts search for labels and buttons. Store is read again after each
 * action so the asserts see what the UI saved. The test edits tenant data directly only under
 * Store.Sync. Each test calls Enter before acting, and seeding with AddOpenSheets comes before
 * Enter so the first load of the list already includes the seeded sheets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuataTix.Assets.UIHelpers;
using QuataTix.Models;
using QuataTix.Server;
using QuataTix.Views.Tablet;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xunit;

namespace QuataTix.Tests
{
    public class TimeSheetsTests : AppTest
    {
        /// <summary>
        /// Reads worker 1's sheets of the "demo" tenant fresh on every call, so a list captured
        /// earlier does not pick up later changes.
        /// </summary>
        List<TimeSheet> Sheets() => Store.TimeSheetsOf("demo", 1);

        /// <summary>
        /// Keeps the order of Sheets(), and the asserts compare it element by element with Days(),
        /// so the column must list sheets in the store's order.
        /// </summary>
        List<DateTime> Dates(int statusId) => Sheets().Where(s => s.StatusId == statusId).Select(s => s.Date).ToList();

        // Open sheets older than the seed's, the newest with a record, so the open list has them whatever the weekday.
        void AddOpenSheets(int count)
        {
            lock (Store.Sync)
            {
                var tenant = Store.GetTenant("demo");
                // For count 3 this adds sheets dated 40, 41 and 42 days back, each with an id from
                // the tenant's NextId.
                for (int i = 0; i < count; i++)
                    tenant.TimeSheets.Add(new TimeSheet { Id = tenant.NextId(), WorkerId = 1, Date = DateTime.Today.AddDays(-40 - i) });
                // Single needs exactly one sheet of worker 1 on that date, so a second call in the
                // same test would throw.
                tenant.TimeSheets.Single(s => s.WorkerId == 1 && s.Date == DateTime.Today.AddDays(-40)).Records.Add(new TimeSheetRecord { Id = tenant.NextId(), ProjectId = 1, ClientId = 1, DurationHours = 1 });
            }
        }

        // Logs in and declines the location prompt the check-in/out column shows first.
        void Enter()
        {
            LogIn();
            Phone.Do("tap 3");
        }

        List<View> Tiles() => Phone.Find<StackLayout>("timeSheetsList").Children.ToList();

        /// <summary>
        /// Record tiles have no TimeSheet property, so GetValue is skipped by the null-conditional
        /// and OfType drops the null, leaving one date per day header in list order.
        /// </summary>
        List<DateTime> Days() => Tiles().Select(t => t.GetType().GetProperty("TimeSheet")?.GetValue(t)).OfType<TimeSheetListModel>().Select(t => t.Date).ToList();

        /// <summary>
        /// Record tiles are recognised by their runtime type name, not by a property.
        /// </summary>
        List<View> Records() => Tiles().Where(t => t.GetType().Name == "TimeSheetRecordGridTemplateContainer").ToList();

        /// <summary>
        /// The cast throws if the combo's selected item is of another type or null for a value
        /// type.
        /// </summary>
        T Selected<T>(string combo) => (T)Phone.Find<SfComboBox>(combo).SelectedItem;

        [Fact]
        public void The_column_lists_open_sheets_switches_tabs_loads_more_and_resizes_record_tiles()
        {
            AddOpenSheets(10);
            Enter();
            // Ten extra open sheets make more than one page, and the first load shows only the
            // first ten open dates.
            Assert.Equal(Dates(SheetStatus.Open).Take(10), Days());
            Assert.NotEmpty(Records());

            Phone.Do("tap timeSheetsSubmittedTab");
            Assert.Equal(Dates(SheetStatus.Submitted), Days());
            Phone.Do("tap timeSheetsClosedTab");
            Assert.Equal(Dates(SheetStatus.Closed), Days());
            Phone.Do("tap timeSheetsOpenTab");
            // Scrolling the open tab loads the remaining pages, so the full open list is expected
            // afterwards.
            Phone.Do("scroll timeSheetsList");
            Assert.Equal(Dates(SheetStatus.Open), Days());

            Phone.Do("pinch timeSheetsList 0.5");
            // A pinch to half size leaves each record tile's inner grid with 4 children, and the
            // 1.5 pinch below brings it to 7.
            Assert.All(Records(), r => Assert.Equal(4, ((Grid)((StackLayout)r).Children[0]).Children.Count));
            Phone.Do("pinch timeSheetsList 1.5");
            Assert.All(Records(), r => Assert.Equal(7, ((Grid)((StackLayout)r).Children[0]).Children.Count));
        }

        [Fact]
        public void New_daily_time_sheet_creates_todays_sheet_then_edits_it()
        {
            Enter();
            Phone.Do("tap floatingActionBtn");
            Assert.Contains("title  Label  \"NEW DAILY TIME SHEET\"", Phone.Do("tap createNewTimeSheetBtn"));
            Phone.Do("pick startTimeEntry 08:30");
            Phone.Do("pick endTimeEntry 16:45");
            // A fractional hour count is refused with the fields message; a whole hour count
            // follows.
            Phone.Do("type hoursEntry 1.5");
            Assert.Contains("errorMessage  Label  \"Make sure all fields are filled out.\"", Phone.Do("tap createBtn"));
            Phone.Do("type hoursEntry 1");
            Phone.Do("type minutesEntry 15");
            Phone.Do("tap createBtn");

            var sheet = Sheets().Single(s => s.Date == DateTime.Today);
            // Tuples compare member by member, so all four saved values are checked in one assert.
            Assert.Equal((new TimeSpan(8, 30, 0), new TimeSpan(16, 45, 0), 1, 15), (sheet.Started.Value, sheet.Finished.Value, sheet.TimeOffInHours, sheet.TimeOffInMinutes));
            // The newly created sheet for today must head the list.
            Assert.Equal(DateTime.Today, Days()[0]);

            Phone.Do("tap floatingActionBtn");
            // With today's sheet in place, the same button now opens the edit form for it.
            Assert.Contains("title  Label  \"EDIT DAILY TIMES SHEET\"", Phone.Do("tap createNewTimeSheetBtn"));
            Phone.Do("pick endTimeEntry 17:30");
            Phone.Do("tap createBtn");

            Assert.Equal(new TimeSpan(17, 30, 0), Sheets().Single(s => s.Date == DateTime.Today).Finished);

            // Checking in (then out) on a new sheet turns the popup into the edit of the sheet it made.
            // (The other picker keeps its default, 5:00 PM or 9:00 AM, so it is set to a time that fits any hour of the run.)
            foreach (var (button, done, other) in new[] { ("checkInBtn", "CHECKED IN", "endTimeEntry 23:59"), ("checkOutBtn", "CHECKED OUT", "startTimeEntry 00:00") })
            {
                lock (Store.Sync)
                    Store.GetTenant("demo").TimeSheets.RemoveAll(s => s.WorkerId == 1 && s.Date == DateTime.Today);
                Phone.Do("tap floatingActionBtn");
                Phone.Do("tap createNewTimeSheetBtn");
                Phone.Do("tap locationHomeBtn");
                Phone.Do("tap " + button);
                var screen = Phone.Do("tap 2");
                Assert.Contains("title  Label  \"EDIT DAILY TIMES SHEET\"", screen);
                Assert.Contains(button + "  SfButton  \"" + done + "\"  disabled", screen);
                Phone.Do("pick " + other);
                Phone.Do("type minutesEntry 20");
                // The popup is taken before createBtn closes it, so its private error label can
                // still be inspected.
                var popup = Phone.Top;
                Phone.Do("tap createBtn");
                Assert.Equal(20, Sheets().Single(s => s.Date == DateTime.Today).TimeOffInMinutes);
                Assert.Empty(PopupNavigation.Instance.PopupStack);
                // Reads the private errorMessage field by reflection; a renamed field would make
                // GetField return null and this line throw.
                Assert.False(((Label)popup.GetType().GetField("errorMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup)).IsVisible); // no CREATE beside UPDATE
            }

            // A refused check-in saves nothing and shows why.
            lock (Store.Sync)
                Store.GetTenant("demo").TimeSheets.RemoveAll(s => s.WorkerId == 1 && s.Date == DateTime.Today);
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewTimeSheetBtn");
            Phone.Do("tap locationHomeBtn");
            Phone.Do("tap checkInBtn");
            // The check-in from the loop is still among the tenant's Checks, so this one is
            // refused and the form stays a new sheet.
            var refused = Phone.Do("tap 2");
            Assert.Contains("errorMessage  Label  \"You have already checked in today\"", refused);
            Assert.Contains("title  Label  \"NEW DAILY TIME SHEET\"", refused);
            Assert.DoesNotContain(Sheets(), s => s.Date == DateTime.Today);

            // Checking in on today's open sheet that has no finish leaves the finish unset.
            Store.CreateTimeSheet(new Caller(Store.GetTenant("demo"), Store.FindWorker("demo", "worker@demo.example")), new Server.Wire.TimeSheetListSubmitModel { Date = DateTime.Today, Started = "12:00 AM", Finished = "" });
            lock (Store.Sync)
                Store.GetTenant("demo").Checks.RemoveAll(c => c.WorkerId == 1);
            // Closes the popup left open by the refused check-in.
            Phone.Do("tap xIcon");
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewTimeSheetBtn");
            Phone.Do("tap locationHomeBtn");
            Phone.Do("tap checkInBtn");
            Assert.DoesNotContain("errorMessage", Phone.Do("tap 2"));
            Assert.Null(Sheets().Single(s => s.Date == DateTime.Today).Finished);
        }

        [Fact]
        public void New_record_is_saved_and_highlighted_and_tapping_it_edits_it()
        {
            Enter();
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewTimeSheetRecordBtn");
            Phone.Do("pick clientDropdown Northwind Traders");
            Phone.Do("pick projectDropdown Website Redesign");
            Phone.Do("pick workShiftDropdown After Hours");
            Phone.Do("type hoursEntry 2");
            Phone.Do("type minutesEntry 30");
            Phone.Do("type descriptionEntry Fixed the header");
            Phone.Do("tap createBtn");

            var record = Sheets().Single(s => s.Date == DateTime.Today).Records.Single();
            // The description comes back wrapped in a paragraph tag, and the client and project
            // names resolve to id 1.
            Assert.Equal((1, 1, 2, 30, "After Hours", "<p>Fixed the header</p>"), (record.ProjectId, record.ClientId, record.DurationHours, record.DurationMinutes, record.WorkShift, record.Description));
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            // The record just saved is marked yellow in the list.
            Assert.Equal(Color.Yellow, Records()[0].BackgroundColor);

            // Tile 0 is today's header, so tile 1 is its record.
            Assert.Contains("title  Label  \"EDIT TIME SHEET\"", Phone.Do("tap timeSheetsList/1"));
            Phone.Do("type hoursEntry 3");
            Phone.Do("tap createBtn");

            // The record object read earlier is checked again, so the edit changed that stored
            // record in place, and its description was kept.
            Assert.Equal((3, "<p>Fixed the header</p>"), (record.DurationHours, record.Description));
        }

        [Fact]
        public void Dropping_a_project_on_a_day_opens_the_record_form_for_both()
        {
            AddOpenSheets(1);
            Enter();
            // Project tile 1 is dragged onto day tile 0; both are noted first to compare with the
            // form the drop opens.
            var project = Phone.Find<ProjectGridTemplateContainer>("projectsList/1").Project;
            var day = Days()[0];

            Phone.Do("drag projectsList/1 timeSheetsList/0");

            Assert.IsType<TimeSheetRecordPopupView>(Phone.Top);
            Assert.Equal(project.ClientId, Selected<ClientModel>("clientDropdown").Id);
            Assert.Equal(project.Id, Selected<SimpleProjectModel>("projectDropdown").Id);
            Assert.Equal(day, Phone.Find<DatePicker>("dateEntry").Date);
        }

        [Fact]
        public void Long_pressing_an_open_sheet_submits_its_week()
        {
            AddOpenSheets(1);
            Enter();
            var day = Days()[0];
            // The week starts on Sunday: for a Wednesday, DayOfWeek is 3, so three days are
            // subtracted.
            var sunday = day.AddDays(-(int)day.DayOfWeek);

            // A long press opens the submit popup titled with that Sunday and the Saturday six
            // days later.
            Assert.Contains("\"TIME SHEETS: " + sunday.ToString("MM/dd/yyyy") + " to " + sunday.AddDays(6).ToString("MM/dd/yyyy") + "\"", Phone.Do("press timeSheetsList/0"));
            Phone.Do("tap submitTimeSheetsBtn");

            Assert.All(Sheets().Where(s => s.Date >= sunday && s.Date < sunday.AddDays(7)), s => Assert.Equal(SheetStatus.Submitted, s.StatusId));
            // The sheet seeded 40 days back must still be open after the week is submitted.
            Assert.Equal(SheetStatus.Open, Sheets().Single(s => s.Date == DateTime.Today.AddDays(-40)).StatusId);
            // After submitting, the column shows the first ten submitted dates.
            Assert.Equal(Dates(SheetStatus.Submitted).Take(10), Days());
        }

        [Fact]
        public void The_record_form_needs_its_fields_and_shows_what_the_server_refuses()
        {
            Enter();
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewTimeSheetRecordBtn");

            Assert.Contains("errorMessage  Label  \"Make sure all fields are filled out.\"", Phone.Do("tap createBtn"));
            // An empty client combo is tinted with this colour when the form is refused.
            Assert.Equal(Color.FromHex("FFA2A2"), Phone.Find<SfComboBox>("clientDropdown").BackgroundColor);

            var submitted = Dates(SheetStatus.Submitted)[0];
            Phone.Do("pick clientDropdown Northwind Traders");
            // The other-activity choice changes which projects the project combo offers, such as
            // Training.
            Phone.Do("tap otherActivityRadioBtn");
            Phone.Do("pick projectDropdown Training");
            // Picking a date whose sheet is already submitted makes the server refuse the record.
            Phone.Do("pick dateEntry " + submitted.ToString("yyyy-MM-dd"));
            Phone.Do("type hoursEntry 1.5");
            Assert.Contains("errorMessage  Label  \"Make sure all fields are filled out.\"", Phone.Do("tap createBtn"));
            Phone.Do("type hoursEntry 1");
            var screen = Phone.Do("tap createBtn");
            Assert.Contains("errorMessage  Label  \"The time sheet of " + submitted.ToString("yyyy-MM-dd") + " is submitted and can no longer be changed\"", screen);
            // After the refusal the minutes field holds 0, which the saved record later carries as
            // its minutes.
            Assert.Contains("minutesEntry  Entry  \"0\"", screen);
            // The same create is tried inside BehindFailingGateway, and the form shows the
            // gateway's status text.
            BehindFailingGateway(() => Assert.Contains("errorMessage  Label  \"Bad Gateway\"", Phone.Do("tap createBtn")));

            Phone.Do("pick dateEntry " + DateTime.Today.ToString("yyyy-MM-dd"));
            Phone.Do("tap createBtn");
            var record = Sheets().Single(s => s.Date == DateTime.Today).Records.Single();
            // 901 is the id that the Training choice resolved to, with the 1 hour and 0 minutes
            // entered.
            Assert.Equal((901, 1, 0), (record.ProjectId, record.DurationHours, record.DurationMinutes));
        }

        [Fact]
        public void A_record_of_a_submitted_sheet_opens_read_only()
        {
            Enter();
            Phone.Do("tap timeSheetsSubmittedTab");
            // Day headers and records share one list, so the first record's position among all
            // tiles gives its path.
            var index = Tiles().IndexOf(Records()[0]);

            var screen = Phone.Do("tap timeSheetsList/" + index);

            // The title has no EDIT and there is no create button, so the form opens read-only.
            Assert.Contains("title  Label  \"TIME SHEET\"", screen);
            Assert.DoesNotContain("createBtn", screen);
        }
    }
}
