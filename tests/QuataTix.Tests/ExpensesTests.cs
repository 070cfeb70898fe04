using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using QuataTix.Server;
using QuataTix.Views.Tablet;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xunit;

namespace QuataTix.Tests
{
    public class ExpensesTests : AppTest
    {
        // A 1x1 PNG, the photo the host's picker gives.
        static readonly byte[] Photo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");

        /// <summary>
        /// The error red comes from the app's resources; fields that are required but empty take it
        /// as their background.
        /// </summary>
        static Color Red => (Color)Application.Current.Resources["lightRedErrorColor"];

        // Logs Wendy in on the tablet and agrees to the location prompt; the expenses column shows the open reports.
        void LogInToExpenses()
        {
            LogIn();
            Phone.Do("tap 2");
        }

        /// <summary>
        /// Throws unless worker 1 has exactly one report with that id.
        /// </summary>
        ExpenseReport Report(int reportId) => Store.ExpenseReportsOf("demo", 1).Single(r => r.ReportId == reportId);

        /// <summary>
        /// Each screen line begins with the element name followed by two spaces, and the leading
        /// newline stops a name from matching inside a longer one: "errorMessage1" does not match
        /// the "errorMessage1_2" line.
        /// </summary>
        bool Shows(string name) => Phone.Screen().Contains("\n" + name + "  ");

        // The action menu's new expense, up to the amount step of a new entry in the open report ER-23.
        void NewEntryInOpenReport()
        {
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewExpenseBtn");
            Phone.Do("tap expenseReportsList/0");
            Phone.Do("pick clientDropdown Northwind Traders");
            Phone.Do("type descriptionEntry Drive to site");
            Phone.Do("pick paymentDropdown Personal Card");
            Phone.Do("tap nextBtn");
        }

        [Fact]
        public void The_column_lists_open_reports_switches_tabs_and_loads_more()
        {
            // Ten reports created one to ten minutes after Store.Now are added before the app
            // loads the list.
            lock (Store.Sync)
            {
                var tenant = Store.GetTenant("demo");
                for (var i = 1; i <= 10; i++)
                    tenant.ExpenseReports.Add(new ExpenseReport { ReportId = tenant.NextId(), WorkerId = 1, Label = "Week " + i, Created = Store.Now.AddMinutes(i) });
            }
            LogInToExpenses();

            var screen = Phone.Screen();
            Assert.Contains("expensesList/0/0/0  Label  \"ER-", screen);
            Assert.DoesNotContain("ER-23: Site visits this month", screen);
            // The ten newer reports come first, so ER-23 is not on the first page; it appears at
            // row 10 only once scrolling loads more, together with its entry Receipt-405.
            screen = Phone.Do("scroll expensesList");
            Assert.Contains("expensesList/10/0/0  Label  \"ER-23: Site visits this month\"", screen);
            Assert.Contains("\"Receipt-405: Meals\"", screen);

            // The Submitted and Closed tabs list other reports, and ER-23, still open, is absent
            // from Submitted.
            screen = Phone.Do("tap expensesSubmittedTab");
            Assert.Contains("expensesList/0/0/0  Label  \"ER-22: Conference trip\"", screen);
            Assert.Contains("\"Receipt-403: Parking\"", screen);
            Assert.DoesNotContain("ER-23", screen);
            Assert.Contains("expensesList/0/0/0  Label  \"ER-21: Client visits\"", Phone.Do("tap expensesClosedTab"));
            Assert.Contains("expensesList/0/0/0  Label  \"ER-", Phone.Do("tap expensesOpenTab"));
        }

        [Fact]
        public void A_new_report_with_a_photographed_receipt_is_created_and_the_column_reloads()
        {
            // The photo goes through a temporary file that the host's "photo" command hands to the
            // picker before takePhotoBtn is tapped.
            var photo = Path.GetTempFileName();
            File.WriteAllBytes(photo, Photo);
            LogInToExpenses();
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewExpenseBtn");
            Phone.Do("tap newReportBtn");
            Phone.Do("type expenseLblEntry Trip to Toronto");
            Phone.Do("tap nextBtn");
            Phone.Do("pick clientDropdown Northwind Traders");
            Phone.Do("pick projectDropdown Website Redesign");
            Phone.Do("pick dateEntry 2026-03-09");
            Phone.Do("type descriptionEntry Taxi to airport");
            Phone.Do("pick paymentDropdown Personal Card");
            Phone.Do("photo " + photo);
            Phone.Do("tap takePhotoBtn");
            // The viewer shows the taken photo from a stream; back closes it.
            Assert.Contains("image  SfImageEditor  source=stream", Phone.Do("tap viewImageLbl"));
            Phone.Do("back");
            Phone.Do("tap nextBtn");
            Phone.Do("pick expenseTypeDropdown Meals");
            Phone.Do("pick localeDropdown Ontario");
            Phone.Do("type finalAmountEntry 113");
            var screen = Phone.Do("tap createBtn");

            Assert.Contains("expensesList/0/0/0  Label  \"ER-", screen);
            Assert.Contains(": Trip to Toronto\"", screen);
            Assert.Contains("expensesList/1/0/1  Label  \"$113.00\"", screen);
            var report = Store.ExpenseReportsOf("demo", 1).Single(r => r.Label == "Trip to Toronto");
            var entry = report.Entries.Single();
            // Ontario tax is split out of the final amount: 113 / 1.13 = 100, leaving an Hst of
            // 13.00, with LocalTaxApplied 1 because it was computed; Personal Card is payment
            // source 2 and the picked project is 1.
            Assert.Equal((new DateTime(2026, 3, 9), 113m, (decimal?)13.00m, (byte)1, (int?)1, 2), (entry.ExpenseDate, entry.TotalAmount, entry.Hst, entry.LocalTaxApplied, entry.ProjectId, entry.PaymentSourceId));
            // The stored receipt must match the photo byte for byte.
            Assert.Equal(Photo, File.ReadAllBytes(Store.UploadFile("demo", entry.FileReceiptPath)));
            File.Delete(photo);
        }

        [Fact]
        public void Kilometres_are_priced_with_the_rate_in_an_existing_report()
        {
            LogInToExpenses();
            NewEntryInOpenReport();
            Phone.Do("pick expenseTypeDropdown Kilometres");
            // Kilometres are priced at 0.55 each, so 120 km shows $66.00 before saving.
            Assert.Contains("finalAmountLbl  Label  \"$66.00\"", Phone.Do("type kilometersEntry 120"));
            var screen = Phone.Do("tap createBtn");

            // After saving, ER-23's row reads $112.25 with the new 66.00 included; the entry
            // stores 120 km, 66.00 and type 3.
            Assert.Contains("expensesList/0/0/1  Label  \"$112.25\"", screen);
            var entry = Report(23).Entries.Last();
            Assert.Equal((120m, 66m, 3), (entry.Kilometer, entry.TotalAmount, entry.ExpenseTypeId));
        }

        [Fact]
        public void Sales_taxes_are_split_out_of_the_final_amount_unless_typed()
        {
            LogInToExpenses();
            NewEntryInOpenReport();
            Phone.Do("pick expenseTypeDropdown Hotel");
            Phone.Do("pick localeDropdown Ontario");
            // The tax field is filled and locked: 150 − 150 / 1.13 = 17.257…, shown as 17.26.
            Assert.Contains("hstEntry  Entry  \"17.26\"  disabled", Phone.Do("type finalAmountEntry 150"));
            // Ticking the checkbox lets the tax be typed, and the entry then keeps 12.50 with
            // LocalTaxApplied 0.
            Phone.Do("tap applyTaxCheckBox");
            Phone.Do("type hstEntry 12.50");
            Phone.Do("tap createBtn");

            var entry = Report(23).Entries.Last();
            Assert.Equal((150m, (decimal?)12.50m, (byte)0), (entry.TotalAmount, entry.Hst, entry.LocalTaxApplied));
        }

        [Fact]
        public void A_foreign_locale_sends_the_receipt_and_local_amounts()
        {
            LogInToExpenses();
            NewEntryInOpenReport();
            Phone.Do("pick expenseTypeDropdown Other");
            Phone.Do("pick otherExpenseTypeDropdown Parking");
            // Choosing the United States locale replaces the final amount with foreign and local
            // receipt amounts.
            var screen = Phone.Do("pick localeDropdown United States");
            Assert.Contains("foreignReceiptAmountEntry", screen);
            Assert.DoesNotContain("finalAmountEntry", screen);
            Phone.Do("type foreignReceiptAmountEntry 20");
            Phone.Do("type localReceiptAmountEntry 27.40");
            Phone.Do("tap createBtn");

            var entry = Report(23).Entries.Last();
            // The local 27.40 becomes the total and the foreign 20 the original amount; Other →
            // Parking is stored as type 6 and the locale as 2.
            Assert.Equal((27.40m, 20m, (int?)2, 6), (entry.TotalAmount, entry.TotalOriginalAmount, entry.LocaleId, entry.ExpenseTypeId));
        }

        [Fact]
        public void The_report_and_receipt_steps_show_their_errors()
        {
            LogInToExpenses();
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewExpenseBtn");
            // Jumping to the receipt step with no report chosen shows errorMessage1_2 and stays on
            // the report step.
            Phone.Do("tap receiptStep");
            Assert.True(Shows("errorMessage1_2") && Shows("reportStepContent") && !Shows("receiptStepContent"));
            Phone.Do("tap newReportBtn");
            // A new report without a label shows errorMessage1 and paints the label field's
            // container #FFA2A2.
            Phone.Do("tap nextBtn");
            Assert.True(Shows("errorMessage1") && Shows("reportStepContent"));
            Assert.Equal(Color.FromHex("#FFA2A2"), Phone.Find<SfTextInputLayout>("expenseLblEntryLayout").ContainerBackgroundColor);

            Phone.Do("type expenseLblEntry Trip");
            Phone.Do("tap nextBtn");
            // The first Next moves on to the receipt step; the second, with its fields empty,
            // shows errorMessage2 and turns client, description and payment red.
            var screen = Phone.Do("tap nextBtn");
            Assert.Contains("errorMessage2  Label  \"Make sure all required fields are filled out.\"", screen);
            Assert.Contains("receiptStepContent", screen);
            Assert.Equal(Red, Phone.Find<SfComboBox>("clientDropdown").BackgroundColor);
            Assert.Equal(Red, Phone.Find<Editor>("descriptionEntry").BackgroundColor);
            Assert.Equal(Red, Phone.Find<SfComboBox>("paymentDropdown").BackgroundColor);
        }

        [Fact]
        public void The_amount_step_requires_the_fields_of_its_type()
        {
            LogInToExpenses();
            NewEntryInOpenReport();
            // Each Create with a field missing keeps errorMessage3 and turns the next required
            // field red, following the chosen type: kilometres need a distance, Other needs a
            // subtype, then a locale, then the amount fields of that locale.
            Assert.Contains("errorMessage3  Label  \"Make sure all fields are filled out.\"", Phone.Do("tap createBtn"));
            Assert.Equal(Red, Phone.Find<SfComboBox>("expenseTypeDropdown").BackgroundColor);
            Phone.Do("pick expenseTypeDropdown Kilometres");
            Phone.Do("tap createBtn");
            Assert.Equal(Red, Phone.Find<SfTextInputLayout>("kilometersEntryLayout").ContainerBackgroundColor);
            Phone.Do("type kilometersEntry 12 km"); // no number, so no amount
            Assert.Contains("errorMessage3  Label  \"Make sure all fields are filled out.\"", Phone.Do("tap createBtn"));
            Phone.Do("pick expenseTypeDropdown Other");
            Phone.Do("tap createBtn");
            Assert.Equal(Red, Phone.Find<SfComboBox>("otherExpenseTypeDropdown").BackgroundColor);
            Phone.Do("pick otherExpenseTypeDropdown Parking");
            Phone.Do("tap createBtn");
            Assert.Equal(Red, Phone.Find<SfComboBox>("localeDropdown").BackgroundColor);
            Phone.Do("pick localeDropdown Ontario");
            Phone.Do("tap createBtn");
            Assert.Equal(Red, Phone.Find<SfTextInputLayout>("finalAmountEntryLayout").ContainerBackgroundColor);
            Phone.Do("pick localeDropdown United States");
            Phone.Do("type foreignReceiptAmountEntry 20");
            Phone.Do("tap createBtn");
            Assert.Equal(Red, Phone.Find<SfTextInputLayout>("localReceiptAmountEntryLayout").ContainerBackgroundColor);

            // After all the refusals ER-23 still has its two seeded entries, so nothing was saved.
            Assert.True(Shows("errorMessage3"));
            Assert.Equal(2, Report(23).Entries.Count);
        }

        [Fact]
        public void A_refused_entry_shows_the_server_message()
        {
            LogInToExpenses();
            NewEntryInOpenReport();
            Phone.Do("pick expenseTypeDropdown Cash Advance (received)");
            Phone.Do("type finalAmountEntry 100");
            // The report is submitted in the store after the form is filled, so the server refuses
            // the new entry.
            lock (Store.Sync)
                Report(23).Status = ExpenseStatus.Submitted;

            Assert.Contains("errorMessage3  Label  \"The expense report ER-23 is submitted and can no longer be changed\"", Phone.Do("tap createBtn"));
            // The refusal leaves the expense popup open on top.
            Assert.IsType<ExpensePopupView>(Phone.Top);
        }

        [Fact]
        public async Task Tapping_an_open_entry_edits_it_with_its_receipt_from_the_uploads()
        {
            // A receipt file is written into the tenant's uploads, and entry 405 is pointed at it.
            lock (Store.Sync)
            {
                Directory.CreateDirectory(Path.Combine(Store.UploadsDir, "demo", "receipts"));
                File.WriteAllBytes(Path.Combine(Store.UploadsDir, "demo", "receipts", "405.png"), Photo);
                var entry = Report(23).Entries.Single(e => e.Id == 405);
                entry.FileReceipt = "Receipt.png";
                entry.FileReceiptPath = "receipts/405.png";
            }
            LogInToExpenses();
            Phone.Do("scroll expensesList"); // an update after paging reloads from the first page
            var screen = Phone.Do("tap expensesList/1");
            Assert.Contains("title  Label  \"Edit Expense for ER-23\"", screen);
            Assert.Contains("descriptionEntry  Editor  \"Lunch with client\"", screen);

            var url = Environment.GetEnvironmentVariable("QUATATIX_SERVER") + "/demo/uploads/receipts/405.png";
            // The viewer loads the receipt by URL from the server's uploads path, and that URL
            // must serve the same bytes.
            Assert.Contains("image  SfImageEditor  source=" + url, Phone.Do("tap viewImageLbl"));
            using (var http = new HttpClient())
                Assert.Equal(Photo, await http.GetByteArrayAsync(url));
            // After closing the viewer, the amount is changed to 22.60, which splits out 2.60
            // (22.60 / 1.13 = 20); the receipt path stays as it was.
            Phone.Do("tap xIcon");
            Phone.Do("tap nextBtn");
            Phone.Do("type finalAmountEntry 22.60");
            screen = Phone.Do("tap createBtn");

            // Row 1 is still entry 405, now showing the new amount.
            Assert.Contains("expensesList/1/0/1  Label  \"$22.60\"", screen);
            var updated = Report(23).Entries.Single(e => e.Id == 405);
            Assert.Equal((22.60m, (decimal?)2.60m, "receipts/405.png"), (updated.TotalAmount, updated.Hst, updated.FileReceiptPath));
        }

        [Fact]
        public void An_entry_of_a_submitted_report_opens_without_saving()
        {
            LogInToExpenses();
            Phone.Do("tap expensesSubmittedTab");
            // An entry of a submitted report opens under a title without "Edit" and with its saved
            // type; its amount step has no Create button.
            Assert.Contains("title  Label  \"Expense for ER-22\"", Phone.Do("tap expensesList/1"));
            var screen = Phone.Do("tap nextBtn");

            Assert.Contains("otherExpenseTypeDropdown  SfComboBox  \"Parking\"", screen);
            Assert.False(Shows("createBtn"));
        }

        [Fact]
        public void Long_pressing_an_open_report_submits_it_for_approval()
        {
            LogInToExpenses();
            // A long press on the open report opens its action menu.
            Assert.Contains("expensesActionTitle  Label  \"Expense Report: ER-23\"", Phone.Do("press expensesList/0"));
            var screen = Phone.Do("tap submitExpenseBtn");

            // Submitting moves ER-23 to Submitted: it leaves the open list and shows first under
            // the Submitted tab, where a long press opens no menu.
            Assert.Equal(ExpenseStatus.Submitted, Report(23).Status);
            Assert.DoesNotContain("ER-23", screen);
            Assert.Contains("expensesList/0/0/0  Label  \"ER-23: Site visits this month\"", Phone.Do("tap expensesSubmittedTab"));
            Assert.DoesNotContain("expensesActionTitle", Phone.Do("press expensesList/0"));
        }
    }
}
