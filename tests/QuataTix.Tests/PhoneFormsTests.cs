/*
 * Walks the phone layout's create and edit forms for projects, time sheet records, daily sheets
 * and expenses. Each test checks both the validation text on the form and the records the
 * in-process Store holds for the demo tenant afterwards. Each test logs in through LogInPhone and
 * opens a dashboard tab, then drives the form with tap, type, pick, press, photo and back
 * commands. The screen dump returned by a save is searched for the reloaded tile, and TileOf turns
 * that tile's label into a path that can be tapped to reopen it. Store collections that the app
 * can change are read under Store.Sync. Error reads a layout's error only while it is flagged, so
 * a cleared field reads as null.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using QuataTix.Host;
using QuataTix.Models;
using QuataTix.Server;
using Wire = QuataTix.Server.Wire;
using QuataTix.Views.Phone;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xunit;

namespace QuataTix.Tests
{
    public class PhoneFormsTests : AppTest
    {
        // Logs in on a phone, agrees to the location data popup and opens a tab of the dashboard.
        Phone LogInPhone(string tab)
        {
            LogIn("phone");
            Phone.Do("tap 2");
            // The tab name is passed to a pick on tabView, so it must name one of that control's
            // tabs.
            Phone.Do("pick tabView " + tab);
            return Phone;
        }

        /// <summary>
        /// Looked up again on every access. AsWendy builds a Caller for direct store calls acting
        /// as that worker, which sets up state as if it came from another device.
        /// </summary>
        Worker Wendy => Store.FindWorker("demo", "worker@demo.example");

        Tenant Demo => Store.GetTenant("demo");

        Caller AsWendy => new Caller(Demo, Wendy);

        // The path of the list tile showing the text.
        static string TileOf(string screen, string text) =>
            Regex.Match(screen, @"^(\w+/\d+)/[\d/]+  Label  """ + Regex.Escape(text) + @"""", RegexOptions.Multiline).Groups[1].Value;

        /// <summary>
        /// Null when the layout is not flagged, so Assert.Null checks that a field has no error.
        /// </summary>
        string Error(string layout) => Phone.Find<SfTextInputLayout>(layout).HasError ? Phone.Find<SfTextInputLayout>(layout).ErrorText : null;

        [Fact]
        public void A_new_project_needs_a_name_and_a_client_an_edited_one_a_name_and_saving_reloads_the_column()
        {
            LogInPhone("projectsTab");
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewProjectBtn");
            // An empty create flags name and client and adds nothing; the demo tenant still holds
            // its 5 projects.
            Phone.Do("tap createBtn");
            Assert.Equal("Project is required", Error("projectNameEntryLayout"));
            Assert.Equal("Client is required", Error("clientDropdownInput"));
            lock (Store.Sync)
                Assert.Equal(5, Demo.Projects.Count);

            Phone.Do("type projectNameEntry Fence Repair");
            Phone.Do("pick clientDropdown Contoso Ltd");
            Phone.Do("pick completionDropdown 20");
            // Clears the completion choice, which makes completion a required error on the next
            // create.
            Phone.Ui.Invoke(() => Phone.Find<SfComboBox>("completionDropdown").Clear()); // the combo box's clear button
            Phone.Do("tap createBtn");
            Assert.Equal("Completion is required", Error("completionDropdownInput"));
            Phone.Do("pick completionDropdown 20");
            var screen = Phone.Do("tap createBtn");
            Project created;
            lock (Store.Sync)
                created = Demo.Projects.Single(p => p.Name == "Fence Repair");
            // The picked client has id 2, the completion is 20, and the project is assigned to the
            // logged-in worker.
            Assert.True(created.ClientId == 2 && created.Completion == 20 && created.AssignedToWorkerId == Wendy.Id);
            Assert.Contains("\"" + created.Code + ": Fence Repair\"", screen);

            // Tapping the new tile opens it for editing. A type command with no text then empties
            // the name.
            Phone.Do("tap " + TileOf(screen, created.Code + ": Fence Repair"));
            Phone.Do("type projectNameEntry");
            Phone.Do("tap createBtn");
            Assert.Equal("Project is required", Error("projectNameEntryLayout"));
            Phone.Do("type projectNameEntry Fence Rebuild");
            Assert.Contains("\"" + created.Code + ": Fence Rebuild\"", Phone.Do("tap createBtn"));
            // The edit changes the same Project object the store already holds; no second project
            // is added.
            Assert.Equal("Fence Rebuild", created.Name);
        }

        [Fact]
        public void A_new_record_needs_client_project_hours_and_minutes_and_saving_reloads_the_time_sheets()
        {
            LogInPhone("timesheetsTab");
            Phone.Do("scroll timeSheetsList"); // saving after paging reloads from the first page
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewTimeSheetRecordBtn");
            // Typing nothing empties the prefilled hours and minutes so that both are flagged.
            Phone.Do("type hoursEntry");
            Phone.Do("type minutesEntry");
            Phone.Do("tap createBtn");
            Assert.Equal("Client is required", Error("clientDropdownInput"));
            Assert.Equal("Project is required", Error("projectDropdownInput"));
            Assert.Equal("Hours are required", Error("hoursEntryLayout"));
            Assert.Equal("Minutes are required", Error("minutesEntryLayout"));

            Phone.Do("pick clientDropdown Northwind Traders");
            Phone.Do("type clientDropdown"); // its text deleted
            // Picking again after the text was deleted checks that the client selection recovers.
            Phone.Do("pick clientDropdown Northwind Traders");
            Phone.Do("pick projectDropdown Data Migration");
            Phone.Do("type hoursEntry 2.5");
            Phone.Do("type minutesEntry 30");
            Phone.Do("pick workShiftDropdown After Hours");
            Phone.Do("tap createBtn");
            // 2.5 hours is rejected as not a whole number, while the other fields keep their
            // values for the next attempt.
            Assert.Equal("Hours must be a whole number", Error("hoursEntryLayout"));
            Phone.Do("type hoursEntry 2");
            var screen = Phone.Do("tap createBtn");

            // Exactly one sheet for today, holding exactly one record; the picked project is
            // project 3.
            var record = Store.TimeSheetsOf("demo", Wendy.Id).Single(s => s.Date == DateTime.Today).Records.Single();
            Assert.True(record.ProjectId == 3 && record.DurationHours == 2 && record.DurationMinutes == 30 && record.WorkShift == "After Hours");
            Assert.Contains("\"PRJ-0003: Data Migration\"", screen);
        }

        [Fact]
        public void A_record_from_a_project_comes_preselected_and_a_closed_other_activity_is_shown_read_only()
        {
            LogInPhone("projectsTab");
            // Pressing the first project tile offers the button that starts a time sheet record
            // from it.
            Phone.Do("press projectsList/0");
            Phone.Do("tap addProjectToTimeSheetsBtn");
            // The record form opens with that project's client and the project itself already
            // selected.
            Assert.Equal("Northwind Traders", ((ClientModel)Phone.Find<SfComboBox>("clientDropdown").SelectedItem).Name);
            Assert.Equal("Website Redesign", ((SimpleProjectModel)Phone.Find<SfComboBox>("projectDropdown").SelectedItem).ProjectName);
            Phone.Do("back");

            Phone.Do("pick tabView timesheetsTab");
            var screen = Phone.Do("tap timeSheetsClosedTab");
            // An other activity from the Closed tab opens read-only: its activity is shown in the
            // project box, hours cannot be edited and the save button is hidden.
            Phone.Do("tap " + TileOf(screen, "OA-901: Training"));
            Assert.Equal("TIME SHEET RECORD", Phone.Find<Label>("title").Text);
            Assert.Equal("Training", ((OtherActivityModel)Phone.Find<SfComboBox>("projectDropdown").SelectedItem).Name);
            Assert.True(Phone.Find<Entry>("hoursEntry").IsReadOnly);
            Assert.False(Phone.Find<SfButton>("createBtn").IsVisible);
        }

        [Fact]
        public void A_new_daily_sheet_checks_in_at_a_location_then_out_and_saving_refreshes_both_columns()
        {
            LogInPhone("timesheetsTab");
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewTimeSheetBtn");
            Phone.Do("tap checkInBtn");
            // Checking in before a location is chosen only shows an error label.
            Assert.Equal("Please select your current location", Phone.Find<Label>("errorMessage").Text);

            Phone.Do("tap locationOfficeBtn");
            // With a location chosen, checking in asks for confirmation, and "tap 2" confirms it,
            // as with the check out below.
            Assert.Contains("\"Are you sure that you want to CHECK IN?\"", Phone.Do("tap checkInBtn"));
            Phone.Do("tap 2");
            Phone.Do("tap checkOutBtn");
            Phone.Do("tap 2");
            Assert.False(Phone.Find<Label>("errorMessage").IsVisible);
            // One "in" and one "out" check at location 1, in that order, are stored for the
            // worker.
            lock (Store.Sync)
                Assert.Equal(new[] { "in:1", "out:1" }, Demo.Checks.Where(c => c.WorkerId == Wendy.Id).Select(c => c.Type + ":" + c.LocationId));

            Phone.Do("type hoursEntry 1.5");
            Phone.Do("tap createBtn");
            var error = Phone.Find<Label>("errorMessage");
            // 1.5 hours of time off is rejected because time off hours and minutes must be whole.
            Assert.Equal("Time off hours and minutes must be whole numbers", error.Text);
            Phone.Do("type hoursEntry 1");
            var screen = Phone.Do("tap createBtn");
            Assert.False(error.IsVisible); // no CREATE beside the UPDATE
            var sheet = Store.TimeSheetsOf("demo", Wendy.Id).Single(s => s.Date == DateTime.Today);
            // The saved sheet takes its start and finish from the two checks and records 1 hour
            // off.
            Assert.True(sheet.Started.HasValue && sheet.Finished.HasValue && sheet.TimeOffInHours == 1);
            // The reloaded tile is titled with today's date as abbreviated month, two-digit day,
            // year and short weekday, upper-cased.
            Assert.Contains("\"" + DateTime.Today.ToString("MMM dd, yyyy, ddd").ToUpper() + "\"", screen);
            Phone.Do("pick tabView checkInOutTab");
            // The check-in tab reflects the check out made on the form.
            Assert.Equal("CHECKED OUT", Phone.Find<SfButton>("checkOutBtn").Text);
        }

        [Fact]
        public void A_refused_check_in_saves_no_sheet_and_one_on_todays_open_sheet_leaves_its_finish_unset()
        {
            // Opens a new daily sheet from the action menu, chooses the office and confirms the
            // check in.
            void CheckInAtTheOffice()
            {
                Phone.Do("tap floatingActionBtn");
                Phone.Do("tap createNewTimeSheetBtn");
                Phone.Do("tap locationOfficeBtn");
                Phone.Do("tap checkInBtn");
                Phone.Do("tap 2");
            }

            Store.CheckInOut(AsWendy, new Wire.TimeSheetCheckSubmitModel { Type = "in", LocationId = 1 }); // on another device
            LogInPhone("timesheetsTab");
            // The app refuses the second check in: the error label shows and no sheet for today is
            // stored.
            CheckInAtTheOffice();
            Assert.True(Phone.Find<Label>("errorMessage").IsVisible);
            Assert.Equal("You have already checked in today", Phone.Find<Label>("errorMessage").Text);
            Assert.DoesNotContain(Store.TimeSheetsOf("demo", Wendy.Id), s => s.Date == DateTime.Today);

            // Closes the form, clears the worker's checks, and creates today's sheet directly in
            // the store with a start and an empty finish.
            Phone.Do("tap xIcon");
            lock (Store.Sync)
                Demo.Checks.RemoveAll(c => c.WorkerId == Wendy.Id);
            Store.CreateTimeSheet(AsWendy, new Wire.TimeSheetListSubmitModel { Date = DateTime.Today, Started = "8:00 AM", Finished = "" });
            CheckInAtTheOffice();
            Assert.False(Phone.Find<Label>("errorMessage").IsVisible);
            // Checking in on that open sheet succeeds and leaves its finish unset.
            Assert.Null(Store.TimeSheetsOf("demo", Wendy.Id).Single(s => s.Date == DateTime.Today).Finished);
        }

        [Fact]
        public void A_submitted_daily_sheet_is_read_only_with_its_own_days_check_in()
        {
            LogInPhone("checkInOutTab");
            // Checks in today from the check-in tab before opening an earlier submitted sheet.
            Phone.Do("tap locationHomeBtn");
            Phone.Do("tap checkInBtn");
            Phone.Do("tap 2");

            Phone.Do("pick tabView timesheetsTab");
            Phone.Do("tap timeSheetsSubmittedTab");
            Phone.Do("tap timeSheetsList/0");
            Assert.Equal("DAILY TIMES SHEET", Phone.Find<Label>("title").Text);
            // The submitted sheet is read-only: its start time is disabled and save is hidden. Its
            // button still reads CHECK IN, showing that sheet's own day and not today's check in
            // made above.
            Assert.False(Phone.Find<VisualElement>("startTimeEntry").IsEnabled);
            Assert.False(Phone.Find<SfButton>("createBtn").IsVisible);
            Assert.Equal("CHECK IN", Phone.Find<SfButton>("checkInBtn").Text);
        }

        [Fact]
        public void A_new_expense_goes_through_report_receipt_and_amount_with_the_sales_tax_and_a_receipt_photo()
        {
            // A temp file holding three bytes serves as the receipt photo; it is deleted once the
            // expense is saved.
            var photo = Path.GetTempFileName();
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            LogInPhone("expensesTab");
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewExpenseBtn");
            Phone.Do("tap newReportBtn");
            // The first step requires a label for the new report.
            Phone.Do("tap nextBtn");
            Assert.Equal("Report Label is required", Error("expenseLblEntryLayout"));
            Phone.Do("type expenseLblEntry Client dinner");
            Phone.Do("tap nextBtn");
            // The second step checks client, description and payment source together.
            Phone.Do("tap nextBtn");
            Assert.Equal("Client is required", Error("clientDropdownLayout"));
            Assert.Equal("Description is required", Error("descriptionEntryLayout"));
            Assert.Equal("Payment Source is required", Error("paymentDropdownLayout"));

            Phone.Do("pick clientDropdown Northwind Traders");
            Phone.Do("type descriptionEntry Dinner with the client");
            Phone.Do("pick paymentDropdown Personal Card");
            // The photo command supplies the file and chooseFileBtn attaches it. Before saving,
            // the preview comes from a stream.
            Phone.Do("photo " + photo);
            Phone.Do("tap chooseFileBtn");
            Phone.Do("tap viewImageLbl");
            Assert.IsType<StreamImageSource>(Phone.Find<SfImageEditor>("image").Source);
            Phone.Do("back");
            Phone.Do("tap nextBtn");
            Phone.Do("tap createBtn");
            Assert.Equal("Expense Type is required", Error("expenseTypeDropdownLayout"));
            Phone.Do("pick expenseTypeDropdown Meals");
            Phone.Do("pick localeDropdown Ontario");
            Phone.Do("type finalAmountEntry 113");
            // A final amount of 113 gives 13.00 tax, which matches a 13% rate included in the
            // total (113 = 100 + 13).
            Assert.Equal("13.00", Phone.Find<Entry>("hstEntry").Text);
            var screen = Phone.Do("tap createBtn");
            File.Delete(photo);

            ExpenseReport report;
            lock (Store.Sync)
                report = Demo.ExpenseReports.Single(r => r.Label == "Client dinner");
            var entry = report.Entries.Single();
            // The entry keeps the total and the tax, marks the local tax as applied, and holds a
            // receipt path.
            Assert.True(entry.TotalAmount == 113 && entry.Hst == 13 && entry.LocalTaxApplied == 1 && entry.FileReceiptPath != null);
            Assert.Contains("\"ER-" + report.ReportId + ": Client dinner\"", screen);

            Phone.Do("tap " + TileOf(screen, "Receipt-" + entry.Id + ": Meals"));
            Phone.Do("tap viewImageLbl");
            // After saving, the preview loads from the server instead, at the tenant's uploads
            // path plus the stored file name.
            Assert.EndsWith("/demo/uploads/" + entry.FileReceiptPath, ((UriImageSource)Phone.Find<SfImageEditor>("image").Source).Uri.ToString());
            Phone.Do("back");
            Phone.Do("tap nextBtn");
            // Editing the amount updates the same entry: Single still finds one entry, now at 120.
            Phone.Do("type finalAmountEntry 120");
            Phone.Do("tap createBtn");
            lock (Store.Sync)
                Assert.Equal(120, report.Entries.Single().TotalAmount);
        }

        [Fact]
        public void A_foreign_receipt_needs_both_amounts_each_on_its_field_and_kilometres_use_the_rate()
        {
            LogInPhone("expensesTab");
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewExpenseBtn");
            // Adds to the first existing report, which the final check finds as report 23.
            Phone.Do("tap expenseReportsList/0");
            Phone.Do("pick clientDropdown Contoso Ltd");
            Phone.Do("type descriptionEntry Parking in Boston");
            Phone.Do("pick paymentDropdown Cash");
            Phone.Do("tap nextBtn");
            Phone.Do("pick expenseTypeDropdown Other");
            Phone.Do("pick otherExpenseTypeDropdown Parking");
            Phone.Do("type otherExpenseTypeDropdown"); // its text deleted
            Phone.Do("pick otherExpenseTypeDropdown Parking");
            Phone.Do("pick localeDropdown United States");
            Phone.Do("type foreignReceiptAmountEntry 20");
            // Only the foreign amount is filled. Its field shows no error, while the local amount
            // is flagged on its own field.
            Phone.Do("tap createBtn");
            Assert.Null(Error("foreignReceiptAmountEntryLayout"));
            Assert.Equal("Local Receipt Amount is required", Error("localReceiptAmountEntryLayout"));

            Phone.Do("pick expenseTypeDropdown Kilometres");
            // "12 km" is not a number, so kilometres are reported as missing.
            Phone.Do("type kilometersEntry 12 km");
            Phone.Do("tap createBtn");
            Assert.Equal("Kilometers are required", Error("kilometersEntryLayout"));
            Phone.Do("type kilometersEntry 40");
            // 40 km gives $22.00, which works out to 0.55 per kilometre.
            Assert.Equal("$22.00", Phone.Find<Label>("finalAmountLbl").Text);
            Phone.Do("tap createBtn");
            lock (Store.Sync)
                Assert.Contains(Demo.ExpenseReports.Single(r => r.ReportId == 23).Entries, e => e.Kilometer == 40 && e.TotalAmount == 22);
        }

        [Fact]
        public void Each_form_of_the_action_menu_closes_with_x_back_to_the_dashboard_and_closes_the_menu()
        {
            LogInPhone("projectsTab");
            // Each menu form leaves the main page; closing it with the x icon returns to the main
            // page with the menu's fabBg backdrop hidden.
            foreach (var button in new[] { "createNewProjectBtn", "createNewTimeSheetRecordBtn", "createNewTimeSheetBtn", "createNewExpenseBtn" })
            {
                Phone.Do("tap floatingActionBtn");
                Phone.Do("tap " + button);
                Assert.IsNotType<PhoneMainPage>(CurrentPage);
                Phone.Do("tap xIcon");
                Assert.IsType<PhoneMainPage>(CurrentPage);
                Assert.False(Phone.Find<VisualElement>("fabBg").IsVisible);
            }
        }
    }
}
