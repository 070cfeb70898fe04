/*
 * Drives a tablet popup for creating or editing an expense in three steps: report, receipt and
 * amount. The string _currentStep records which step is showing; the Toggle*Step methods switch
 * panels and buttons and mark progress-bar steps as reached, while NextSection, PreviousSection
 * and ChangeStep gate moves on the step validators. The expense-type and locale pickers decide
 * which amount, kilometre, tax and foreign-currency fields appear. The default constructor starts
 * a new expense at the report step; the other constructor opens an existing expense at the receipt
 * step with the report step locked.
 */
using MR.Gestures;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuataTix.Assets.UIHelpers;
using QuataTix.Models;
using QuataTix.Services;
using QuataTix.ViewModels.Columns;
using QuataTix.ViewModels.Phone;

namespace QuataTix.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpensePopupView : PopupPage
    {
        ExpensesColumnViewModel _expensesViewModel;
        PhoneExpenseFormPageViewModel _viewModel;
        /// <summary>
        /// Holds "report", "receipt" or "amount"; only the Toggle*Step methods set it, and only
        /// when called with true.
        /// </summary>
        string _currentStep;
        ReceiptFileModel _receiptFile;
        string _receiptFileUrl;
        /// <summary>
        /// When set, the matching report is drawn as selected each time DisplayExpenseReports
        /// rebuilds the list.
        /// </summary>
        ExpenseReportModel _selectedExpenseReport;
        ExpenseEntrySubmitModel _selectedExpense;
        /// <summary>
        /// Set from ExpensesService when the "Kilometres" type is chosen.
        /// </summary>
        decimal _kilometerCalculationRate;
        /// <summary>
        /// isEdit locks the report step and hides the back button on the receipt step; isTypeOpen
        /// decides whether the create/update button shows on the amount step.
        /// </summary>
        bool isEdit, isTypeOpen;

        /// <summary>
        /// New-expense path: starts at the report step and loads the open expense reports into the
        /// list.
        /// </summary>
        public ExpensePopupView()
        {
            InitializeComponent();
            isTypeOpen = true;

            _currentStep = "report";

            _viewModel = new PhoneExpenseFormPageViewModel();
            _expensesViewModel = new ExpensesColumnViewModel();
            _expensesViewModel.ExpensesType = "open";
            // The load runs asynchronously, so the list fills after the constructor has returned.
            DisplayExpenseReports(_expensesViewModel.GetExpenses());

            BindingContext = _viewModel;
        }

        /// <summary>
        /// Edit path: the title shows the expense's report id, prefixed with "Edit" only when
        /// isTypeOpen is true.
        /// </summary>
        public ExpensePopupView(ExpenseEntryModel expense, bool isTypeOpen)
        {
			InitializeComponent();
            this.isTypeOpen = isTypeOpen;
            if (isTypeOpen)
            {
                title.Text = "Edit Expense for ER-" + expense.ReportId.ToString();
            }
            else
            {
                title.Text = "Expense for ER-" + expense.ReportId.ToString();
            }

            createBtn.Text = "Update";
            _currentStep = "receipt";
            isEdit = true;

            // InitPage is async void, so it returns at its first await and the two step toggles
            // below run before the options load and the form is filled.
            InitPage(expense.Id);
            ToggleReportStep(false);
            ToggleReceiptStep(true);
		}

		/// <summary>
		/// Builds a fresh view model and awaits its options, then binds it and fills the form for
		/// the given expense id.
		/// </summary>
		private async void InitPage(int expenseId)
		{
			_viewModel = new PhoneExpenseFormPageViewModel();
			await _viewModel.InitOptions();
			BindingContext = _viewModel;

			_expensesViewModel = new ExpensesColumnViewModel();
            _expensesViewModel.ExpensesType = "open";

            PopulateForm(expenseId);

            receiptStep.Status = Syncfusion.XForms.ProgressBar.StepStatus.Reached;
        }

        /// <summary>
        /// The tapped step is identified by its display text. "Report" is reachable only when not
        /// editing. "Receipt" needs a valid report step, and any other step text needs both the
        /// report and the receipt steps to be valid. If a check fails, the first step that failed
        /// is shown instead.
        /// </summary>
        void ChangeStep(System.Object sender, Syncfusion.XForms.ProgressBar.StepTappedEventArgs e)
        {
            string step = e.Item.PrimaryText;

            if (step == "Report")
            {
                if (!isEdit)
                {
                    ToggleAmountStep(false);
                    ToggleReceiptStep(false);
                    ToggleReportStep(true);
                }
            }
            else if (step == "Receipt")
            {
                if (ValidateReportStep())
                {
                    ToggleAmountStep(false);
                    ToggleReportStep(false);
                    ToggleReceiptStep(true);
                }
                else
                {
                    ToggleAmountStep(false);
                    ToggleReceiptStep(false);
                    ToggleReportStep(true);
                }
            }
            else
            {
                if (ValidateReportStep())
                {
                    if (ValidateReceiptStep())
                    {
                        ToggleReceiptStep(false);
                        ToggleReportStep(false);
                        ToggleAmountStep(true);
                    }
                    else
                    {
                        ToggleAmountStep(false);
                        ToggleReportStep(false);
                        ToggleReceiptStep(true);
                    }
                }
                else
                {
                    ToggleAmountStep(false);
                    ToggleReceiptStep(false);
                    ToggleReportStep(true);
                }
            }
        }

        /// <summary>
        /// Turns the close icon red and sends "close action button menu" through MessagingCenter
        /// before popping this popup with animation.
        /// </summary>
        private async void xIcon_Tapped(object sender, TapEventArgs e)
        {
            xIcon.TextColor = Color.FromHex("EC0000");
            MessagingCenter.Send(this, "close action button menu");
            await PopupNavigation.PopAsync(true);
        }

        /// <summary>
        /// Clears the chosen report, reloads the report list so no entry is drawn as selected, and
        /// shows the label form with its next and cancel buttons.
        /// </summary>
        void ShowExpenseLblForm(System.Object sender, System.EventArgs e)
        {
            _selectedExpenseReport = null;
            DisplayExpenseReports(_expensesViewModel.GetExpenses());
            lblForm.IsVisible = true;
            nextBtn.IsVisible = true;
            cancelBtn.IsVisible = true;
            newReportBtn.IsVisible = false;
        }

        void HideExpenseForm(object sender, EventArgs e)
        {
            lblForm.IsVisible = false;
            nextBtn.IsVisible = false;
            cancelBtn.IsVisible = false;
            newReportBtn.IsVisible = true;
        }

        /// <summary>
        /// Awaits the report task and rebuilds the list. An empty result leaves any existing rows
        /// in place, because clearing happens only inside the count check.
        /// </summary>
        async void DisplayExpenseReports(Task<List<ExpenseReportModel>> expensesTask)
        {
            var expenses = await expensesTask;
            if (expenses.Count() > 0)
            {
                if (expenseReportsList.Children.Count > 0)
                {
                    expenseReportsList.Children.Clear();
                }

                foreach (var expense in expenses)
                {
                    ExpenseReportFormGridTemplateContainer gridContainer = new ExpenseReportFormGridTemplateContainer(expense);
                    ExpenseReportFormGridTemplate gridTemplate;

                    // Passes true to the template only for the report whose ReportId matches the
                    // current selection, so at most that report is drawn as selected.
                    if (_selectedExpenseReport != null && expense.ReportId == _selectedExpenseReport.ReportId)
                    {
                        gridTemplate = new ExpenseReportFormGridTemplate(expense, true);
                    }
                    else
                    {
                        gridTemplate = new ExpenseReportFormGridTemplate(expense, false);
                    }
                    gridContainer.Children.Add(gridTemplate.GridTemplate);
                    // Each row's tap is routed to ExpenseReportTapped.
                    gridContainer.Tapped += (s, e) => ExpenseReportTapped(s, e);
                    expenseReportsList.Children.Add(gridContainer);
                }
            }
        }
        /// <summary>
        /// Moves forward one step, but only after that step validates. On the amount step it does
        /// nothing, since that step ends with the create button.
        /// </summary>
        private void NextSection(object sender, EventArgs e)
        {
            if (_currentStep == "report")
            {
                if (ValidateReportStep())
                {
                    ToggleReportStep(false);
                    ToggleReceiptStep(true);
                }
            }
            else if (_currentStep == "receipt")
            {
                if (ValidateReceiptStep())
                {
                    ToggleReceiptStep(false);
                    ToggleAmountStep(true);
                }
            }
        }

        /// <summary>
        /// Moves back one step with no validation. On the report step it does nothing.
        /// </summary>
        private void PreviousSection(object sender, EventArgs e)
        {
            if (_currentStep == "receipt")
            {
                ToggleReceiptStep(false);
                ToggleReportStep(true);
            }
            else if (_currentStep == "amount")
            {
                ToggleAmountStep(false);
                ToggleReceiptStep(true);
            }
        }

        /// <summary>
        /// Turns keyboard offset and system padding on for this step, which holds text entry.
        /// </summary>
        private void ToggleReportStep(bool isActive)
        {
            HasKeyboardOffset = true;
            HasSystemPadding = true;
            if (isActive == true)
            {
                _currentStep = "report";
                // Back and next are hidden on the report step; moving on goes through the label
                // form or the step bar.
                backBtn.IsVisible = false;
                nextBtn.IsVisible = false;
                reportStep.Status = Syncfusion.XForms.ProgressBar.StepStatus.Reached;
                reportStepContent.IsVisible = true;
                // Cancel shows only if a report label has already been typed.
                if (!string.IsNullOrEmpty(expenseLblEntry.Text))
                {
                    cancelBtn.IsVisible = true;
                }
            }
            else
            {
                // Leaving the report step marks the receipt step as reached.
                receiptStep.Status = Syncfusion.XForms.ProgressBar.StepStatus.Reached;
                reportStepContent.IsVisible = false;
                cancelBtn.IsVisible = false;
            }
        }

        /// <summary>
        /// Turns keyboard offset and padding off while the receipt step is active or being left.
        /// </summary>
        private void ToggleReceiptStep(bool isActive)
        {
            HasKeyboardOffset = false;
            HasSystemPadding = false;
            if (isActive == true)
            {
                _currentStep = "receipt";
                receiptStepContent.IsVisible = true;
                nextBtn.IsVisible = true;
                // When editing, the report step cannot be reopened, so no back button is shown
                // here.
                if (!isEdit) { backBtn.IsVisible = true; }
            }
            else
            {
                backBtn.IsVisible = false;
                receiptStepContent.IsVisible = false;
            }
            // Runs on both branches, so the receipt step is marked reached whenever this method is
            // called.
            receiptStep.Status = Syncfusion.XForms.ProgressBar.StepStatus.Reached;
        }

        private void ToggleAmountStep(bool isActive)
        {
            HasKeyboardOffset = true;
            HasSystemPadding = true;
            if (isActive == true)
            {
                _currentStep = "amount";
                amountStep.Status = Syncfusion.XForms.ProgressBar.StepStatus.Reached;
                amountStepContent.IsVisible = true;
                backBtn.IsVisible = true;
                nextBtn.IsVisible = false;
                createBtn.IsVisible = true;
                // Overrides the line above, so the button shows only when isTypeOpen is true.
                createBtn.IsVisible = isTypeOpen;
                if(isTypeOpen)
                {
                    // Uses the app-wide "loginBtnColor" resource; a missing key would throw here.
                    createBtn.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["loginBtnColor"];
                }
                else
                {
                    createBtn.BackgroundColor = Color.Gray;
                }              
            }
            else
            {
                backBtn.IsVisible = false;
                amountStepContent.IsVisible = false;
                createBtn.IsVisible = false;
            }
        }
        /// <summary>
        /// Resets every dependent field and clears the entered amounts before showing the fields
        /// for the new type. "Kilometres" shows the distance field and a read-only final-amount
        /// label in place of the entry, and it fetches the rate per kilometre. Other types except
        /// "Cash Advance (received)" show the locale picker, "Other" adds its free-text field, and
        /// every type except "Kilometres" shows the final-amount field.
        /// </summary>
        async void ExpenseTypeSelectionChanged(System.Object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            HideFields();
            ClearAmountFieldsVals();

            if (e.Value.ToString() != "")
            {
                PopulateExpenseTypeDescription(e.Value as ExpenseTypeModel);
                var selectedType = (e.Value as ExpenseTypeModel).Name;
                if(selectedType == "Kilometres")
                {
                    kilometersField.IsVisible = true;
                    finalAmountField.IsVisible = true;
                    finalAmountLbl.IsVisible = true;
                    finalAmountEntryLayout.IsVisible = false;
                    var rate = await ExpensesService.GetKilometerCalculationRate();
                    // The awaited rate is cast to decimal.
                    _kilometerCalculationRate = (decimal)rate;
                }
                else if(selectedType != "Cash Advance (received)")
                {
                    localeField.IsVisible = true;
                }


                if (selectedType == "Other")
                {
                    otherField.IsVisible = true;
                }

                if (selectedType != "Kilometres" && selectedType != null)
                {
                    finalAmountField.IsVisible = true;
                }

            }

        }

        /// <summary>
        /// Returns the amount section to its default: everything hidden, the locale selection
        /// cleared, and the editable final-amount entry shown instead of the label.
        /// </summary>
        private void HideFields()
        {
            kilometersField.IsVisible = false;
            finalAmountField.IsVisible = false;
            otherField.IsVisible = false;
            expenseTypeDescriptionContainer.IsVisible = false;
            localeField.IsVisible = false;
            localeDropdown.SelectedItem = null;
            taxFields.IsVisible = false;
            foreignCurrencyFields.IsVisible = false;
            finalAmountLbl.IsVisible = false;
            finalAmountEntryLayout.IsVisible = true;
        }

        /// <summary>
        /// Hides amount and tax fields and clears both receipt-amount entries. If a final amount
        /// exists, it reruns the tax calculation by passing a synthetic text-changed event whose
        /// old and new text are the same. A home locale (IsHomeLocale == 1) then shows the tax
        /// fields with tax applied; any other locale clears the final amount and shows the
        /// foreign-currency fields; no locale leaves the tax fields hidden.
        /// </summary>
        private void LocaleSelectionChanged(System.Object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            var selectedLocale = e.Value as ExpenseLocaleModel;

            HideFinalAmountFields();
            HideTaxFields();
            localReceiptAmountEntry.Text = string.Empty;
            foreignReceiptAmountEntry.Text = string.Empty;
            if (!string.IsNullOrEmpty(finalAmountEntry.Text))
            {
                CalculateLocaleTax(new object(), new Xamarin.Forms.TextChangedEventArgs(finalAmountEntry.Text, finalAmountEntry.Text));
            }
            if (selectedLocale != null)
            {
                if (selectedLocale.IsHomeLocale == 1)
                {
                    finalAmountField.IsVisible = true;
                    taxFields.IsVisible = true;
                    applyTaxCheckBox.IsChecked = true;
                    // Builds the checkbox caption from each positive rate. For example, Localtax
                    // 0, Localtax2 5 and Localtax3 7 give "(GST: 5%, PST: 7%)". If all rates are
                    // zero the caption ends in "()".
                    string taxFieldNames = "(";

                    if (selectedLocale.Localtax > 0)
                    {
                        hstField.IsVisible = true;
                        taxFieldNames = taxFieldNames + "HST: " + selectedLocale.Localtax + "%";
                    }
                    if (selectedLocale.Localtax2 > 0)
                    {
                        gstField.IsVisible = true;
                        // A length above 1 means a tax was already added after "(", so a separator
                        // is needed.
                        if (taxFieldNames.Length > 1)
                            taxFieldNames = taxFieldNames + ", ";
                        taxFieldNames = taxFieldNames + "GST: " + selectedLocale.Localtax2 + "%";
                    }
                    if (selectedLocale.Localtax3 > 0)
                    {
                        pstField.IsVisible = true;
                        if (taxFieldNames.Length > 1)
                            taxFieldNames = taxFieldNames + ", ";
                        taxFieldNames = taxFieldNames + "PST: " + selectedLocale.Localtax3 + "%";
                    }
                    if (selectedLocale.Localtax4 > 0)
                    {
                        qstField.IsVisible = true;
                        if (taxFieldNames.Length > 1)
                            taxFieldNames = taxFieldNames + ", ";
                        taxFieldNames = taxFieldNames + "QST: " + selectedLocale.Localtax4 + "%";
                    }

                    taxFieldNames = taxFieldNames + ")";

                    applyTaxCheckBox.Text = "Apply Sales Tax " + taxFieldNames;
                }
                else
                {
                    finalAmountEntry.Text = string.Empty;
                    foreignCurrencyFields.IsVisible = true;
                    finalAmountField.IsVisible = false;
                }
            }
            else
            {
                taxFields.IsVisible = false;
            }
        }


        /// <summary>
        /// Hides each tax row as well as the container, so rows from an earlier locale are not left
        /// visible.
        /// </summary>
        private void HideTaxFields()
        {
            gstField.IsVisible = false;
            hstField.IsVisible = false;
            pstField.IsVisible = false;
            qstField.IsVisible = false;
            taxFields.IsVisible = false;
        }
        private void HideFinalAmountFields()
        {
            finalAmountField.IsVisible = false;
            foreignCurrencyFields.IsVisible = false;
        }
        /// <summary>
        /// Clears the kilometre entry, the final-amount entry and the final-amount label.
        /// </summary>
        private void ClearAmountFieldsVals()
        {
            kilometersEntry.Text = string.Empty;
            finalAmountEntry.Text = string.Empty;
            finalAmountLbl.Text = string.Empty;
        }
    }
}
