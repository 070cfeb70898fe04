/*
 * Holds the tablet main page's state: two independent tab indexes, vertical and horizontal, and
 * four option lists, each with a current TypeOptionModel selection. The constructor builds the
 * lists and selects the first entry of each. The project list gets a third entry only when
 * Authentication.IsUserAuthorized returns true. Both index setters send the same "toggle floating
 * btn" message, false on index 0 and true otherwise, so whichever index changed last decides the
 * button. The four step commands keep their index between 0 and 4, and SideBarTabCommand sends
 * "toggle drawer".
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using QuataTix.Services.Auth;
using Xamarin.Forms;


namespace QuataTix.ViewModels.Tablet
{
    public class TabletMainPageViewModel: BindableObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Public fields: writing them directly skips the notification and the floating-button
        /// message that the matching properties send.
        /// </summary>
        public int selectedTabIndex;

        public int selectedTabIndexHorizontal;

        private ObservableCollection<TypeOptionModel> _projectTypeOptions;
        private TypeOptionModel _selectedProjectType;

        private ObservableCollection<TypeOptionModel> _timeSheetTypeOptions;
        private TypeOptionModel _selectedTimeSheetType;

        private ObservableCollection<TypeOptionModel> _expenseTypeOptions;
        private TypeOptionModel _selectedExpenseType;

        private ObservableCollection<TypeOptionModel> _notificationFilterOptions;
        private TypeOptionModel _selectedNotificationFilter;

        /// <summary>
        /// Each read of these properties creates a new Command instance.
        /// </summary>
        public ICommand RigthTabCommand => new Command(OnRightTabClicked);
        public ICommand LeftTabCommand => new Command(OnLeftTabClicked);

        public ICommand RigthTabCommandHorizontal => new Command(OnRightTabClickedHorizontal);
        public ICommand LeftTabCommandHorizontal => new Command(OnLeftTabClickedHorizontal);
        public ICommand SideBarTabCommand => new Command(ToggleDrawer);

        public ObservableCollection<TypeOptionModel> ProjectTypeOptions
        {
            get => _projectTypeOptions;
            set => this.SetProperty(ref _projectTypeOptions, value);
        }

        public ObservableCollection<TypeOptionModel> TimeSheetTypeOptions
        {
            get => _timeSheetTypeOptions; 
            set => this.SetProperty(ref _timeSheetTypeOptions, value);
        }

        public ObservableCollection<TypeOptionModel> ExpenseTypeOptions
        {
            get => _expenseTypeOptions;
            set => this.SetProperty(ref _expenseTypeOptions, value);
        }

        public ObservableCollection<TypeOptionModel> NotificationFilterOptions
        {
            get => _notificationFilterOptions;
            set => this.SetProperty(ref _notificationFilterOptions, value);
        }

        /// <summary>
        /// The constructor sets each selection to an element of its option list, so the selected
        /// object is one of the list's own instances.
        /// </summary>
        public TypeOptionModel SelectedProjectType
        {
            get => _selectedProjectType; 
            set => this.SetProperty(ref _selectedProjectType, value);
        }

        public TypeOptionModel SelectedTimeSheetType
        {
            get => _selectedTimeSheetType; 
            set => this.SetProperty(ref _selectedTimeSheetType, value);
        }

        public TypeOptionModel SelectedExpenseType
        {
            get => _selectedExpenseType; 
            set => this.SetProperty(ref _selectedExpenseType, value);
        }

        public TypeOptionModel SelectedNotificationFilter
        {
            get => _selectedNotificationFilter; 
            set => this.SetProperty(ref _selectedNotificationFilter, value);
        }

        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                // There is no equality check, so re-setting the same index resends the
                // notification and the message.
                selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));

                switch (SelectedTabIndex)
                {
                    case 0:
                        MessagingCenter.Send(this, "toggle floating btn", false);
                        break;
                    default:
                        MessagingCenter.Send(this, "toggle floating btn", true);
                        break;
                }
            }
        }

        public int SelectedTabIndexHorizontal
        {
            get => selectedTabIndexHorizontal;
            set
            {
                // This index is independent of SelectedTabIndex, but both send the same message,
                // so moving either tab overrides what the other last sent.
                selectedTabIndexHorizontal = value;
                OnPropertyChanged(nameof(SelectedTabIndexHorizontal));

                switch (SelectedTabIndexHorizontal)
                {
                    case 0:
                        MessagingCenter.Send(this, "toggle floating btn", false);
                        break;
                    default:
                        MessagingCenter.Send(this, "toggle floating btn", true);
                        break;
                }
            }
        }

        public TabletMainPageViewModel()
        {
            // "personal" and "team" always take indexes 0 and 1, whatever the user's
            // authorization.
            ProjectTypeOptions = new ObservableCollection<TypeOptionModel>
            {
                new TypeOptionModel {Name = "My Projects", Type = "personal"},
                new TypeOptionModel {Name = "Team Projects", Type = "team"}
            };

            // For example, an authorized user gets three project options: personal, team and
            // subordinate.
            if (Authentication.IsUserAuthorized())
            {
                ProjectTypeOptions.Add(new TypeOptionModel {Name = "Subordinate Projects", Type = "subordinate"});
            }

            // Index 0 is always "personal", so the default selection does not depend on the
            // optional third entry.
            SelectedProjectType = ProjectTypeOptions[0];

            TimeSheetTypeOptions = new ObservableCollection<TypeOptionModel>
            {
                new TypeOptionModel {Name = "Open Time Sheets", Type = "open"},
                new TypeOptionModel {Name = "Submitted Time Sheets", Type = "submitted"},
                new TypeOptionModel {Name = "Closed Time Sheets", Type = "closed"}
            };
            // The time-sheet, expense and notification lists have fixed contents, and each
            // defaults to its first entry: "open", "open" and "all".
            SelectedTimeSheetType = TimeSheetTypeOptions[0];

            ExpenseTypeOptions = new ObservableCollection<TypeOptionModel>
            {
                new TypeOptionModel {Name = "Open Expenses", Type = "open"},
                new TypeOptionModel {Name = "Submitted Expenses", Type = "submitted"},
                new TypeOptionModel {Name = "Closed Expenses", Type = "closed"}
            };
            SelectedExpenseType = ExpenseTypeOptions[0];
            
            NotificationFilterOptions = new ObservableCollection<TypeOptionModel>
            {
                new TypeOptionModel {Name = "All", Type = "all"},
                new TypeOptionModel {Name = "New", Type = "new"},
                new TypeOptionModel {Name = "Date", Type = "date"}
            };
            SelectedNotificationFilter = NotificationFilterOptions[0];
            
        }

        /// <summary>
        /// The method compares with object.Equals; for the collections this is a reference check,
        /// so assigning a new list always notifies.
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

        public void OnRightTabClicked()
        {
            // This bounds the vertical index to 0..4; for example, a right step at 4 and a left
            // step at 0 both leave it unchanged.
            if (SelectedTabIndex < 4)
            {
                SelectedTabIndex += 1;
            }
        }

        public void OnLeftTabClicked()
        {
            if (SelectedTabIndex > 0)
            {
                SelectedTabIndex -= 1;
            }
        }

        /// <summary>
        /// The same 0..4 bound applies to the horizontal index, tracked separately from the
        /// vertical one.
        /// </summary>
        public void OnRightTabClickedHorizontal()
        {
            if (SelectedTabIndexHorizontal < 4)
            {
                SelectedTabIndexHorizontal += 1;
            }
        }

        public void OnLeftTabClickedHorizontal()
        {
            if (SelectedTabIndexHorizontal > 0)
            {
                SelectedTabIndexHorizontal -= 1;
            }
        }

        public void ToggleDrawer()
        {
            // The drawer message carries no payload, the same as on the phone page.
            MessagingCenter.Send(this, "toggle drawer");
        }

    }
}
