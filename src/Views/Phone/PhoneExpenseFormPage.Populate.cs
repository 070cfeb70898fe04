/*
 * Fills the phone expense form from a stored expense so it can be viewed or edited. PopulateForm
 * fetches the expense by id into _selectedExpense, then matches its ids against the view model's
 * option lists to set each dropdown. It then branches on the expense type to decide which amount
 * fields to fill. PopulateLocaleAndAmountFields reads _selectedExpense, so it only works after
 * PopulateForm has set that field. ClearAmountFieldsVals empties the kilometre and final-amount
 * inputs.
 */
using System;
using System.Linq;
using Syncfusion.XForms.ComboBox;
using QuataTix.Models;
using QuataTix.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuataTix.ViewModels.Columns;
using MR.Gestures;
using QuataTix.Helpers;
using QuataTix.ViewModels.Phone;

namespace QuataTix.Views.Phone
{
    public partial class PhoneExpenseFormPage : Xamarin.Forms.ContentPage
    {
        private async void PopulateForm(int expenseId)
        {
            _selectedExpense = await ExpensesService.GetExpense(expenseId);

            // The full receipt URL is the environment's upload base plus the stored relative path,
            // and the view-image label only appears when a receipt exists.
            if (_selectedExpense.FileReceipt != null)
            {
                viewImageLbl.IsVisible = true;
                _receiptFileUrl = Services.Constants.GenerateFileUploadsUrl(SxAppConfig.ActiveUser.Environment) + _selectedExpense.FileReceiptPath;
            }

            // ReportId is read with .Value, so the expense is expected to belong to a report.
            _selectedExpenseReport = new ExpenseReportModel
            {
                ReportId = _selectedExpense.ReportId.Value
            };

            // FirstOrDefault yields null when no option matches, which leaves the dropdown without
            // a selection.
            clientDropdown.SelectedItem = _viewModel.ClientOptions.Where(x => x.Id == _selectedExpense.ClientId).FirstOrDefault();

            if (_selectedExpense.ProjectId != null)
            {
                // The project options are loaded for this client first, because the selection
                // below is looked up in the list this call fills.
                await _viewModel.SetClientProjectOptions(_selectedExpense.ClientId);
                projectDropdown.SelectedItem = _viewModel.ClientProjectOptions.Where(x => x.Id == _selectedExpense.ProjectId).FirstOrDefault();
            }

            dateEntry.Date = _selectedExpense.ExpenseDate;

            descriptionEntry.Text = _selectedExpense.Description;

            paymentDropdown.SelectedItem = _viewModel.PaymentSourceOptions.Where(x => x.Id == _selectedExpense.PaymentSourceId).FirstOrDefault();

            expenseTypeDropdown.SelectedItem = _viewModel.ExpenseTypeOptions.Where(x => x.Id == _selectedExpense.ExpenseType.Id).FirstOrDefault();

            if (_selectedExpense.ExpenseType.Name == "Kilometres")
            {
                kilometersEntry.Text = _selectedExpense.Kilometer.ToString();

                finalAmountEntry.Text = _selectedExpense.TotalAmount.ToString();
                // The custom format ".00" has no integer placeholder, so 12.5 shows as "$12.50"
                // and 0.5 as "$.50".
                finalAmountLbl.Text = string.Format("${0:.00}", _selectedExpense.TotalAmount);
            }
            else if (_selectedExpense.ExpenseType.Name == "Cash Advance (received)")
            {
                finalAmountEntry.Text = _selectedExpense.TotalAmount.ToString();
            }
            else
            {
                // For these types the main dropdown is switched to the "Other" entry, replacing
                // the choice made above. The actual type is then selected in the secondary
                // dropdown.
                if (_selectedExpense.ExpenseType.Enabled == 2) // other expense type
                {
                    expenseTypeDropdown.SelectedItem = _viewModel.ExpenseTypeOptions.Where(x => x.Name == "Other").FirstOrDefault();
                    otherExpenseTypeDropdown.SelectedItem = _viewModel.OtherExpenseTypeOptions.Where(x => x.Id == _selectedExpense.ExpenseType.Id).FirstOrDefault();
                    PopulateLocaleAndAmountFields();

                }
                else
                {
                    PopulateLocaleAndAmountFields();
                }
            }
            
            // Refreshes the report list using the expenses currently held by the expenses view
            // model.
            DisplayExpenseReports(_expensesViewModel.GetExpenses());
        }

        private void PopulateLocaleAndAmountFields()
        {
            localeDropdown.SelectedItem = _viewModel.ExpenseLocaleOptions.Where(x => x.Id == _selectedExpense.LocaleId).FirstOrDefault();

            // This expects the expense's locale to be among the options, since the match is
            // dereferenced directly.
            if (_viewModel.ExpenseLocaleOptions.Where(x => x.Id == _selectedExpense.LocaleId).FirstOrDefault().IsHomeLocale == 1)
            {
                // When local tax was applied, only the total is shown. Otherwise the tax checkbox
                // is cleared and each tax field is filled only if its value is present.
                if (_selectedExpense.LocalTaxApplied == 1)
                {
                    finalAmountEntry.Text = _selectedExpense.TotalAmount.ToString();
                }
                else
                {
                    applyTaxCheckBox.IsChecked = false;
                    finalAmountEntry.Text = _selectedExpense.TotalAmount.ToString();
                    if (_selectedExpense.Hst != null)
                    {
                        hstEntry.Text = _selectedExpense.Hst.ToString();
                    }
                    if (_selectedExpense.Localtax2 != null)
                    {
                        gstEntry.Text = _selectedExpense.Localtax2.ToString();
                    }
                    if (_selectedExpense.Localtax3 != null)
                    {
                        pstEntry.Text = _selectedExpense.Localtax3.ToString();
                    }
                    if (_selectedExpense.Localtax4 != null)
                    {
                        qstEntry.Text = _selectedExpense.Localtax4.ToString();
                    }
                }
            }
            else
            {
                // For a non-home locale, both the original foreign receipt amount and the
                // converted local total are shown.
                foreignReceiptAmountEntry.Text = _selectedExpense.TotalOriginalAmount.ToString();
                localReceiptAmountEntry.Text = _selectedExpense.TotalAmount.ToString();
            }
        }

        /// <summary>
        /// Empties the kilometre entry, the final-amount entry and the formatted amount label.
        /// </summary>
        private void ClearAmountFieldsVals()
        {
            kilometersEntry.Text = string.Empty;
            finalAmountEntry.Text = string.Empty;
            finalAmountLbl.Text = string.Empty;
        }
    }
}
