/*
 * Tracks the phone main page's tab, calendar range and list-filter state, and relays tab and
 * drawer actions through MessagingCenter. Writing SelectedTabIndex sends "toggle floating btn"
 * with false on tab 0 and true on any other tab. The left and right commands step that index
 * within 0 to 4. The constructor seeds the four filter strings with "personal", "open", "open" and
 * "all".
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using QuataTix.Services.Auth;
using Xamarin.Forms;
using SelectionRange = Syncfusion.SfCalendar.XForms.SelectionRange;

namespace QuataTix.ViewModels.Phone
{
    public class PhoneMainPageViewModel: BindableObject, INotifyPropertyChanged
    {
        private SelectionRange _selectrange;
        private string _selectedProjectType;
        private string _selectedTimeSheetType;
        private string _selectedExpensesType;
        private string _selectedNotificationFilters;


        /// <summary>
        /// Each read of these expression-bodied properties builds a new Command instance.
        /// </summary>
        public ICommand RigthTabCommand => new Command(OnRightTabClicked);
        public ICommand LeftTabCommand => new Command(OnLeftTabClicked);
        public ICommand SideBarTabCommand => new Command(ToggleDrawer);

        public SelectionRange SelectedRange
        {
            get => _selectrange;
            set
            {
                _selectrange = value;
                // This setter notifies on every assignment, even when the range is unchanged,
                // unlike the SetProperty-based ones.
                OnPropertyChanged("SelectedRange");
            }
        }
        
        public string SelectedProjectType
        {
            get => _selectedProjectType; 
            set => this.SetProperty(ref _selectedProjectType, value);
        }

        public string SelectedTimeSheetType
        {
            get => _selectedTimeSheetType; 
            set => this.SetProperty(ref _selectedTimeSheetType, value);
        }

        public string SelectedExpensesType
        {
            get => _selectedExpensesType; 
            set => this.SetProperty(ref _selectedExpensesType, value);
        }

        public string SelectedNotificationFilter
        {
            get => _selectedNotificationFilters; 
            set => this.SetProperty(ref _selectedNotificationFilters, value);
        }

        /// <summary>
        /// Writing this public field directly bypasses both the change notification and the
        /// floating-button message.
        /// </summary>
        public int selectedTabIndex;
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                // There is no equality check, so setting the same index resends both the
                // notification and the message.
                selectedTabIndex = value;
                OnPropertyChanged("SelectedTabIndex");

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

        public PhoneMainPageViewModel()
        {
            SelectedProjectType = "personal";
            SelectedTimeSheetType = "open";
            SelectedExpensesType = "open";
            SelectedNotificationFilter = "all";
        }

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
            // The upper limit of 4 allows indexes 0 to 4; at 4 the right command does nothing, and
            // at 0 the left one does nothing.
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

        public void ToggleDrawer()
        {
            // The message carries no payload; subscribers decide how to toggle.
            MessagingCenter.Send(this, "toggle drawer");
        }

    }
}
