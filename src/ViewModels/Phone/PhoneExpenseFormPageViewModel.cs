/*
 * Loads the pick lists for an expense form from the expense, client and project services and
 * exposes each one as a bindable ObservableCollection. InitOptions fills every list except
 * ClientProjectOptions, which stays null until SetClientProjectOptions is called with a client id.
 * Expense types are split by their Enabled value, so one service result feeds two lists. Each
 * option property is replaced with a whole new collection, so bindings see one change per list
 * rather than one per item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using QuataTix.Models;
using QuataTix.Services;
using Xamarin.Forms;


namespace QuataTix.ViewModels.Phone
{
    public class PhoneExpenseFormPageViewModel: BindableObject, INotifyPropertyChanged
    {
        private ObservableCollection<ExpenseTypeModel> _expenseTypeOptions;
        private ObservableCollection<ExpenseLocaleModel> _expenseLocaleOptions;
        private ObservableCollection<ExpenseTypeModel> _otherExpenseTypeOptions;
        private ObservableCollection<ClientModel> _clientOptions;
        private ObservableCollection<SimpleProjectModel> _clientProjectOptions;
        private ObservableCollection<ExpensePaymentSourceModel> _paymentSourceOptions;

        public ObservableCollection<ExpenseTypeModel> ExpenseTypeOptions
        {
            get => _expenseTypeOptions;
            set => this.SetProperty(ref _expenseTypeOptions, value);
        }

        public ObservableCollection<ExpenseLocaleModel> ExpenseLocaleOptions
        {
            get => _expenseLocaleOptions;
            set => this.SetProperty(ref _expenseLocaleOptions, value);
        }

        public ObservableCollection<ExpenseTypeModel> OtherExpenseTypeOptions
        {
            get => _otherExpenseTypeOptions;
            set => this.SetProperty(ref _otherExpenseTypeOptions, value);
        }

        public ObservableCollection<ClientModel> ClientOptions
        {
            get => _clientOptions;
            set => this.SetProperty(ref _clientOptions, value);
        }

        public ObservableCollection<SimpleProjectModel> ClientProjectOptions
        {
            get => _clientProjectOptions;
            set => this.SetProperty(ref _clientProjectOptions, value);
        }

        public ObservableCollection<ExpensePaymentSourceModel> PaymentSourceOptions
        {
            get => _paymentSourceOptions;
            set => this.SetProperty(ref _paymentSourceOptions, value);
        }

        public PhoneExpenseFormPageViewModel()
        {
           // The task is not awaited, so the constructor returns before any list is filled and the
           // lists stay null until the service calls finish; an exception from InitOptions is not
           // observed here.
           this.InitOptions();
        }

        /// <summary>
        /// This appends to an existing collection one item at a time, raising a CollectionChanged
        /// event for each, unlike the property setters, which swap the whole collection.
        /// </summary>
        public void AddRange(ObservableCollection<ExpenseTypeModel> observableCollection, List<ExpenseTypeModel> list)
        {
            foreach (ExpenseTypeModel e in list)
            {
                observableCollection.Add(e);
            }
        }

        public async Task<bool> InitOptions()
        {
            // The four calls run one after another, so the wait is their sum; if any call throws,
            // the later calls do not run and no option property is assigned.
            List<ExpenseTypeModel> types = await ExpensesService.GetExpenseTypes();
            List<ExpenseLocaleModel> locales = await ExpensesService.GetExpenseLocales();
            List<ClientModel> clients = await ClientsService.GetList();
            List<ExpensePaymentSourceModel> payments = await ExpensesService.GetExpensePaymentSources();

            // Enabled values 0 and 1 go to the main list and 2 to the other list; for example,
            // types with Enabled 0, 1, 2 and 3 put two in the main list, one in the other and drop
            // the last.
            this.ExpenseTypeOptions = new ObservableCollection<ExpenseTypeModel>(
                types.Where(x => x.Enabled == 1 || x.Enabled == 0));
            this.ExpenseLocaleOptions = new ObservableCollection<ExpenseLocaleModel>(locales);
            this.OtherExpenseTypeOptions = new ObservableCollection<ExpenseTypeModel>(
                types.Where(x => x.Enabled == 2));
            this.ClientOptions = new ObservableCollection<ClientModel>(clients);
            this.PaymentSourceOptions = new ObservableCollection<ExpensePaymentSourceModel>(payments);

            // The result is always true when reached; failures surface only as exceptions from the
            // awaited calls.
            return true;
        }

        /// <summary>
        /// The project list is replaced on each call, so picking another client discards the
        /// previous client's projects.
        /// </summary>
        public async Task<bool> SetClientProjectOptions(int clientId)
        {
            var clientProjects = await ProjectsService.GetClientProjects(clientId);
            this.ClientProjectOptions = new ObservableCollection<SimpleProjectModel>(clientProjects);
            return true;
        }

        /// <summary>
        /// Collections compare by reference, so assigning a new collection always notifies, even
        /// when it holds the same items.
        /// </summary>
        bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
