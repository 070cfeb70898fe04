/*
 * Shows a column of expense reports, each followed directly by rows for its entries, and pages
 * through data fetched by a view model. Setting ExpensesType resets to page one and reloads.
 * Messages from the phone and tablet pages either advance a page ("load more expenses") or reset
 * to page one after an expense is created, updated or submitted. DisplayExpensesList awaits the
 * fetch, clears the rows only when on page one, then appends report and entry rows whose gestures
 * are re-raised as this view's events. It finishes by sending "expenses loaded", which pairs with
 * the "started loading" message sent on a type change.
 */
#pragma warning disable
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MR.Gestures;
[assembly: global::Xamarin.Forms.Xaml.XamlResourceIdAttribute("QuataTix.Views.Columns.ExpensesColumnView.xaml", "Views/Columns/ExpensesColumnView.xaml", typeof(global::QuataTix.Views.Columns.ExpensesColumnView))]
namespace QuataTix.Views.Columns {
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\Columns\\ExpensesColumnView.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ExpensesColumnView : global::Xamarin.Forms.ContentView {
        
        /// <summary>
        /// Defaults to an empty string and binds two-way; each change runs ExpensesTypeChanged,
        /// which triggers a reload.
        /// </summary>
        public static readonly global::Xamarin.Forms.BindableProperty ExpensesTypeProperty = global::Xamarin.Forms.BindableProperty.Create("ExpensesType", typeof(string), typeof(global::QuataTix.Views.Columns.ExpensesColumnView), ""
                    , defaultBindingMode: global::Xamarin.Forms.BindingMode.TwoWay, propertyChanged: ExpensesTypeChanged);

        /// <summary>
        /// Holds the current Page and ExpensesType that every reload path reads and mutates.
        /// </summary>
        private global::QuataTix.ViewModels.Columns.ExpensesColumnViewModel _viewModel;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::MR.Gestures.StackLayout expensesList;

        /// <summary>
        /// Builds the single root StackLayout in code with spacing 4, registers it as
        /// "expensesList" and sets it as Content. It defers to runtime XAML loading whenever a
        /// resource loader or XAML file provider can supply the markup.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Generated code.")]
        private void InitializeComponent() {
            if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled) {
                var resourceLoader = global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery {AssemblyName = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(ExpensesColumnView)).Assembly.GetName(), ResourcePath = "Views/Columns/ExpensesColumnView.xaml", Instance = this});
                if (resourceLoader) {
                    __InitComponentRuntime();
                    return;
                }
            }
if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null) {
__InitComponentRuntime();
return;
}
global::MR.Gestures.StackLayout __rootStackLayout;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__rootStackLayout = new global::MR.Gestures.StackLayout(), new global::System.Uri("Views\\Columns\\ExpensesColumnView.xaml;assembly=QuataTix", global::System.UriKind.RelativeOrAbsolute), 10, 10);global::QuataTix.Views.Columns.ExpensesColumnView __root;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__root = this, new global::System.Uri("Views\\Columns\\ExpensesColumnView.xaml;assembly=QuataTix", global::System.UriKind.RelativeOrAbsolute), 2, 2);global::Xamarin.Forms.Internals.INameScope __nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(__root);
            if (__nameScope == null)
                __nameScope = new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(__root, __nameScope);
            __nameScope.RegisterName("expensesList", __rootStackLayout);
            if (__rootStackLayout.StyleId == null)
              __rootStackLayout.StyleId = "expensesList";
            expensesList = __rootStackLayout;
            __rootStackLayout.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 4d);
            __root.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, __rootStackLayout);
        }
        /// <summary>
        /// Fallback path: parses the markup at runtime and then resolves the one named element.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ExpensesColumnView));
            expensesList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::MR.Gestures.StackLayout>(this, "expensesList");
        }

        public string ExpensesType { get { return (string)GetValue(ExpensesTypeProperty); } set { SetValue(ExpensesTypeProperty, value); } }
        
        /// <summary>
        /// The cast is valid because the property is registered on this type; the handler reads
        /// _viewModel, so it relies on the constructor having created it.
        /// </summary>
        private static void ExpensesTypeChanged(global::Xamarin.Forms.BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ExpensesColumnView)bindable;

            // Announced before the fetch starts; the matching "expenses loaded" is sent when
            // DisplayExpensesList ends.
            MessagingCenter.Send<ExpensesColumnView>(view, "started loading");
            // Going back to page one makes DisplayExpensesList clear the old rows instead of
            // appending to them.
            view._viewModel.Page = 1;
            view._viewModel.ExpensesType = (string)newValue;
            // The returned task is not awaited, so this callback returns before the rows are
            // built.
            view.DisplayExpensesList(view._viewModel.GetExpenses());
        }

        public delegate void ExpenseEntryTappedEventHandler(object sender, MR.Gestures.TapEventArgs e);
        public event ExpenseEntryTappedEventHandler ExpenseEntryTapped;

        public delegate void ExpenseReportTappedEventHandler(object sender, MR.Gestures.TapEventArgs e);
        public event ExpenseReportTappedEventHandler ExpenseReportTapped;

        public delegate void ExpenseReportLongPressingEventHandler(object sender, MR.Gestures.LongPressEventArgs e);
        public event ExpenseReportLongPressingEventHandler ExpenseReportLongPressing;

        public ExpensesColumnView()
        {
            InitializeComponent();

            _viewModel = new ViewModels.Columns.ExpensesColumnViewModel();

            // Subscriptions are keyed by sender type, so the same message is handled separately
            // for phone and tablet pages. Incrementing Page first means rows are appended, for
            // example page 1 becomes 2 and the existing rows stay.
            MessagingCenter.Subscribe<Phone.PhoneMainPage>(this, "load more expenses", async (sender) => 
            {
                _viewModel.Page++;

                await DisplayExpensesList(_viewModel.GetExpenses());
            });

            MessagingCenter.Subscribe<Tablet.TabletMainPage>(this, "load more expenses", async (sender) =>
            {
                _viewModel.Page++;

                await DisplayExpensesList(_viewModel.GetExpenses());
            });

            // After a create, update or submit, the list is rebuilt from page one so the changed
            // report appears in its fetched position.
            MessagingCenter.Subscribe<Phone.PhoneExpenseFormPage>(this, "expense entry created", async (sender) =>
            {
                _viewModel.Page = 1;

                await DisplayExpensesList(_viewModel.GetExpenses());
            });

            MessagingCenter.Subscribe<Phone.PhoneExpenseFormPage>(this, "expense entry updated", async (sender) =>
            {
                _viewModel.Page = 1;

                await DisplayExpensesList(_viewModel.GetExpenses());
            });

            MessagingCenter.Subscribe<Tablet.ExpensePopupView>(this, "expense entry created", async (sender) =>
            {
                _viewModel.Page = 1;

                await DisplayExpensesList(_viewModel.GetExpenses());
            });

            MessagingCenter.Subscribe<Tablet.ExpensePopupView>(this, "expense entry updated", async (sender) =>
            {
                _viewModel.Page = 1;

                await DisplayExpensesList(_viewModel.GetExpenses());
            });

            MessagingCenter.Subscribe<Phone.PhoneMainPage>(this, "expense submitted for approval", async (sender) =>
            {
                _viewModel.Page = 1;

                await DisplayExpensesList(_viewModel.GetExpenses());
            });

            MessagingCenter.Subscribe<Tablet.TabletMainPage>(this, "expense submitted for approval", async (sender) =>
            {
                _viewModel.Page = 1;

                await DisplayExpensesList(_viewModel.GetExpenses());
            });
        }

        /// <summary>
        /// Example: on page 2, a result of 3 reports with 2 entries each appends 9 rows after the
        /// existing ones, in the order report, entry, entry, report, and so on.
        /// </summary>
        public async Task DisplayExpensesList(Task<List<Models.ExpenseReportModel>> expensesTask)
        {
            var expenses = await expensesTask;

            // Page is read after the await, so the clear depends on the page value when the fetch
            // completes.
            if (_viewModel.Page == 1) expensesList.Children.Clear();

            // A null or empty result adds nothing, but the list is still cleared on page one and
            // "expenses loaded" is still sent.
            if (expenses != null)
            {
                if (expenses.Count() > 0)
                {
                    for (int i = 0; i < expenses.Count(); i++)
                    {
                        Assets.UIHelpers.ExpenseReportGridTemplateContainer expenseReportContainer = new Assets.UIHelpers.ExpenseReportGridTemplateContainer(expenses[i]);
                        Assets.UIHelpers.ExpenseReportGridTemplate expenseReportGridTemplate = new Assets.UIHelpers.ExpenseReportGridTemplate(expenses[i]);

                        expenseReportContainer.Children.Add(expenseReportGridTemplate.GridTemplate);

                        // The lambdas route gestures through the virtual On… methods, so
                        // subclasses can intercept them before the public events fire.
                        expenseReportContainer.Tapped += (object s, TapEventArgs e) => OnExpenseReportTapped(s, e);
                        expenseReportContainer.LongPressing += (object s, LongPressEventArgs e) => OnExpenseReportLongPressing(s, e);

                        expensesList.Children.Add(expenseReportContainer);

                        // Entry rows are added right after their report row, which keeps each
                        // report's entries grouped beneath it.
                        for (int j = 0; j < expenses[i].Entries.Count(); j++)
                        {
                            Assets.UIHelpers.ExpenseEntryGridTemplateContainer expenseEntryContainer = new Assets.UIHelpers.ExpenseEntryGridTemplateContainer(expenses[i].Entries[j]);
                            Assets.UIHelpers.ExpenseEntryGridTemplate expenseEntryTemplate = new Assets.UIHelpers.ExpenseEntryGridTemplate(expenses[i].Entries[j]);

                            expenseEntryContainer.Children.Add(expenseEntryTemplate.GridTemplate);

                            expenseEntryContainer.Tapped += (object s, TapEventArgs e) => OnExpenseEntryTapped(s, e);

                            expensesList.Children.Add(expenseEntryContainer);
                        }
                    }
                }
            }

            MessagingCenter.Send<ExpensesColumnView>(this, "expenses loaded");
        }

        /// <summary>
        /// With no subscribers the null-conditional call does nothing; the sender passed on is the
        /// tapped container, not this view.
        /// </summary>
        protected virtual void OnExpenseEntryTapped(object sender, TapEventArgs e)
        {
            ExpenseEntryTapped?.Invoke(sender, e);
        }

        protected virtual void OnExpenseReportTapped(object sender, TapEventArgs e)
        {
            ExpenseReportTapped?.Invoke(sender, e);
        }

        protected virtual void OnExpenseReportLongPressing(object sender, LongPressEventArgs e)
        {
            ExpenseReportLongPressing?.Invoke(sender, e);
        }
    }
}
