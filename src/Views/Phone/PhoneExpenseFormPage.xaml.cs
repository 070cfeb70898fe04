/*
 * Builds and navigates the three-step expense form: report, receipt, amount. The parameterless
 * constructor starts a new expense at the report step and lists open reports. The other
 * constructor opens an existing expense at the receipt step, in read-only form when `isTypeOpen`
 * is false. `_currentStep` holds "report", "receipt" or "amount"; the `Toggle*Step` methods set it
 * along with visibility and step status, and `NextSection`, `PreviousSection` and `ChangeStep`
 * move between steps using the validators in the other half of the class. Choosing an expense type
 * decides which amount fields appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuataTix.Models;
using QuataTix.Services;
using QuataTix.Assets.UIHelpers;
using QuataTix.ViewModels.Columns;
using QuataTix.ViewModels.Phone;
using MR.Gestures;
using Syncfusion.XForms.ComboBox;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneExpenseFormPage : ContentPage
    {
        ExpensesColumnViewModel _expensesViewModel;
        PhoneExpenseFormPageViewModel _viewModel;
        /// <summary>
        /// One of "report", "receipt" or "amount". `NextSection` and `PreviousSection` branch on
        /// it.
        /// </summary>
        string _currentStep;
        /// <summary>
        /// Receipt bytes captured in this session. When set, they take precedence over
        /// `_receiptFileUrl`.
        /// </summary>
        ReceiptFileModel _receiptFile;
        string _receiptFileUrl;
        /// <summary>
        /// Null means a new report labelled from `expenseLblEntry`; otherwise the expense goes into
        /// this report.
        /// </summary>
        ExpenseReportModel _selectedExpenseReport;
        ExpenseEntrySubmitModel _selectedExpense;
        /// <summary>
        /// Per-kilometre rate fetched when "Kilometres" is chosen.
        /// </summary>
        decimal _kilometerCalculationRate;
        bool isEdit;
        /// <summary>
        /// False opens the expense read-only and hides the create/update button.
        /// </summary>
        bool isTypeOpen;

        /// <summary>
        /// New-expense mode: `isTypeOpen` is true so the create button can show, and the open
        /// reports are loaded for the report step.
        /// </summary>
        public PhoneExpenseFormPage()
        {
            InitializeComponent();

            isTypeOpen = true;

            _currentStep = "report";
            _viewModel = new PhoneExpenseFormPageViewModel();
            _expensesViewModel = new ExpensesColumnViewModel();
            _expensesViewModel.ExpensesType = "open";

            DisplayExpenseReports(_expensesViewModel.GetExpenses());
            BindingContext = _viewModel;
        }

        /// <summary>
        /// Edit mode skips the report step. When `isTypeOpen` is false, every input is locked and
        /// the capture buttons and tax checkbox are disabled.
        /// </summary>
        public PhoneExpenseFormPage(ExpenseEntryModel expense, bool isTypeOpen)
        {
            InitializeComponent();
            this.isTypeOpen = isTypeOpen;

            if(isTypeOpen)
            {
                title.Text = "EDIT EXPENSE FOR ER-" + expense.ReportId;
            }
            else
            {
                title.Text = "EXPENSE FOR ER-" + expense.ReportId;
                clientDropdown.IsEditableMode = false;
                projectDropdown.IsEditableMode = false;
                dateEntry.IsEnabled = false;
                descriptionEntry.IsReadOnly = true;
                paymentDropdown.IsEditableMode = false;
                expenseTypeDropdown.IsEditableMode = false;
                otherExpenseTypeDropdown.IsEditableMode = false;
                localeDropdown.IsEditableMode = false;
                foreignReceiptAmountEntry.IsReadOnly = true;
                localReceiptAmountEntry.IsReadOnly = true;
                finalAmountEntry.IsReadOnly = true;
                gstEntry.IsReadOnly = true;
                hstEntry.IsReadOnly = true;
                pstEntry.IsReadOnly = true;
                qstEntry.IsReadOnly = true;
                takePhotoBtn.IsVisible = false;
                chooseFileBtn.IsVisible = false;
                applyTaxCheckBox.IsEnabled = false;
            }
            // Set even in read-only mode, where `ToggleAmountStep` hides the button anyway.
            createBtn.Text = "UPDATE";

            _currentStep = "receipt";
            isEdit = true;
            // `InitPage` is `async void`, so the step toggles below run before its awaited options
            // load.
            InitPage(expense.Id);
            ToggleReportStep(false);
            ToggleReceiptStep(true);
        }

        /// <summary>
        /// Options are awaited before binding and before `PopulateForm`, so the dropdowns have
        /// items when the saved expense is filled in.
        /// </summary>
        async void InitPage(int expenseId)
        {
            _viewModel = new PhoneExpenseFormPageViewModel();
            await _viewModel.InitOptions();

            BindingContext = _viewModel;
            
            _expensesViewModel = new ExpensesColumnViewModel();
            _expensesViewModel.ExpensesType = "open";

            PopulateForm(expenseId);

            receiptStep.Status = StepStatus.InProgress;
        }

        /// <summary>
        /// Handles taps on the progress bar by step name. "Report" is ignored when editing.
        /// "Receipt" needs a valid report step. Any other step needs both earlier steps, and a
        /// failure shows the first step that failed.
        /// </summary>
        void ChangeStep(System.Object sender, Syncfusion.XForms.ProgressBar.StepTappedEventArgs e)
        {
            string stepText = e.Item.PrimaryText;

            if(stepText == "Report")
            {
                if(!isEdit)
                {
                    ToggleAmountStep(false);
                    ToggleReceiptStep(false);
                    ToggleReportStep(true);
                }
            }
            else if(stepText == "Receipt")
            {
                if(ValidateReportStep())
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
                if(ValidateReportStep())
                {
                    if(ValidateReceiptStep())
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
        /// Closes the page, first sending "close action button menu" through `MessagingCenter`.
        /// </summary>
        async void xIcon_Tapped(System.Object sender, MR.Gestures.TapEventArgs e)
        {
            this.xIcon.TextColor = Color.FromHex("EC0000");
            MessagingCenter.Send<PhoneExpenseFormPage>(this, "close action button menu");
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Starting a new report clears the selected one and redraws the list so no card stays
        /// highlighted.
        /// </summary>
        void ShowExpenseLblForm(Object sender, EventArgs e)
        {
            _selectedExpenseReport = null;
            DisplayExpenseReports(_expensesViewModel.GetExpenses());
            lblForm.IsVisible = true;
            nextBtn.IsVisible = true;
            cancelBtn.IsVisible = true;
            newReportBtn.IsVisible = false;
        }

        void HideExpenseForm(Object sender, EventArgs e)
        {
            lblForm.IsVisible = false;
            nextBtn.IsVisible = false;
            cancelBtn.IsVisible = false;
            newReportBtn.IsVisible = true;
        }

        /// <summary>
        /// `async void`, so callers do not wait for the redraw. An empty result leaves the current
        /// cards in place. Otherwise the list is rebuilt and the card whose `ReportId` matches the
        /// selected report is drawn highlighted.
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
                    var expenseTemplateContainer = new ExpenseReportFormGridTemplateContainer(expense);

                    ExpenseReportFormGridTemplate expenseTemplate;

                    if(_selectedExpenseReport != null && expense.ReportId == _selectedExpenseReport.ReportId)
                    {
                        expenseTemplate = new ExpenseReportFormGridTemplate(expense, true);
                    }
                    else
                    {
                        expenseTemplate = new ExpenseReportFormGridTemplate(expense, false);
                    }

                    expenseTemplateContainer.Children.Add(expenseTemplate.GridTemplate);

                    expenseTemplateContainer.Tapped += (s, e) =>
                    {
                        ExpenseReportTapped(s, e);
                    };

                    expenseReportsList.Children.Add(expenseTemplateContainer);
                }
            }
        }

        /// <summary>
        /// Moves forward only after the current step validates. The amount step has no next, since
        /// its next button is hidden.
        /// </summary>
        void NextSection(System.Object sender, System.EventArgs e)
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
        /// Going back needs no validation.
        /// </summary>
        void PreviousSection(System.Object sender, System.EventArgs e)
        {
            if(_currentStep == "receipt")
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
        /// Deactivating marks the receipt step as in progress, since that is the only step entered
        /// after the report step.
        /// </summary>
        void ToggleReportStep(bool isActive)
        {
            if(isActive)
            {
                _currentStep = "report";
                backBtn.IsVisible = false;
                reportStep.Status = StepStatus.InProgress;
                reportStepContent.IsVisible = true;

                // Cancel only makes sense once a label has been typed.
                if(!String.IsNullOrEmpty(expenseLblEntry.Text))
                {
                    cancelBtn.IsVisible = true;
                }
            }
            else
            {
                receiptStep.Status = StepStatus.InProgress;
                reportStepContent.IsVisible = false;
                cancelBtn.IsVisible = false;
            }
        }

        void ToggleReceiptStep(bool isActive)
        {
            if(isActive)
            {
                _currentStep = "receipt";
                receiptStep.Status = StepStatus.InProgress;
                receiptStepContent.IsVisible = true;
                nextBtn.IsVisible = true;

                // The report step is not reachable when editing, so no back button is offered.
                if(!isEdit)
                {
                    backBtn.IsVisible = true;
                }
            }
            else
            {
                backBtn.IsVisible = false;
                receiptStepContent.IsVisible = false;
            }
        }

        void ToggleAmountStep(bool isActive)
        {
            if(isActive)
            {
                _currentStep = "amount";
                amountStep.Status = StepStatus.InProgress;
                amountStepContent.IsVisible = true;
                backBtn.IsVisible = true;
                nextBtn.IsVisible = false;
                createBtn.IsVisible = true;

                // Overrides the line above: read-only views hide the button, and the colour below
                // follows the same flag.
                createBtn.IsVisible = isTypeOpen;

                if(isTypeOpen)
                {
                    createBtn.BackgroundColor = (Color)Application.Current.Resources["loginBtnColor"];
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
        /// Resets visible fields and amount values before applying the new type. A value whose text
        /// is empty is treated as no selection.
        /// </summary>
        async void ExpenseTypeSelectionChanged(System.Object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            HideFields();
            ClearAmountFieldsVals();

            if (e.Value.ToString() != "")
            {
                PopulateExpenseTypeDescription(e.Value as ExpenseTypeModel);

                string selectedType = (e.Value as ExpenseTypeModel).Name;

                // Kilometres swaps the editable final amount for a computed label and fetches the
                // rate each time the type is chosen.
                if (selectedType == "Kilometres")
                {
                    kilometersField.IsVisible = true;
                    finalAmountField.IsVisible = true;
                    finalAmountLbl.IsVisible = true;
                    finalAmountEntryLayout.IsVisible = false;
                    var rateResp = await ExpensesService.GetKilometerCalculationRate();
                    _kilometerCalculationRate = rateResp.Value;
                    
                }
                else if(selectedType != "Cash Advance (received)")
                {
                    localeField.IsVisible = true;
                }

                if(selectedType == "Other")
                {
                    otherField.IsVisible = true;
                }

                // Every type except kilometres enters its final amount directly.
                // `LocaleSelectionChanged` later hides it again for foreign locales.
                if(selectedType != null && selectedType != "Kilometres")
                {
                    finalAmountField.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Clearing the locale drops any tax or foreign-amount setup from the previous type. Making
        /// the entry layout visible undoes the kilometres swap.
        /// </summary>
        void HideFields()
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
    }
}
