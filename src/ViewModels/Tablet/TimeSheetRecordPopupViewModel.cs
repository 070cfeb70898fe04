/*
 * Supplies a fixed list of three work-shift labels for a time-sheet record popup, built once in
 * the constructor.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;


namespace QuataTix.ViewModels.Tablet
{
    public class TimeSheetRecordPopupViewModel: BindableObject, INotifyPropertyChanged
    {
        private ObservableCollection<string> _workShiftValues;

        public ObservableCollection<string> WorkShiftValues
        {
            get { return _workShiftValues; }
            set
            {
                // This is a reference comparison, so only a different collection instance
                // notifies; changes to items inside the list are reported by the
                // ObservableCollection itself.
                if (_workShiftValues != value)
                {
                    _workShiftValues = value;
                    this.OnPropertyChanged("WorkShiftValues");
                }
            }
        }

        public TimeSheetRecordPopupViewModel()
        {
            // The label order here is the order in which the three shifts are listed.
            WorkShiftValues = new ObservableCollection<string>
            {
                "Regular Hours",
                "After Hours",
                "Week-End"
            };
        }

    }
}
