/*
 * Keeps the background worker, location service and location permission services passed to the
 * constructor. On construction it asks the permission service to set its notification only when
 * that service reports none is set yet.
 */
using QuataTix.Services;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuataTix.ViewModels {
    public class LoginViewModel {
        private readonly IBackgroundWorker _backgroundWorker;
        private readonly ILocationService _locationService;
        private readonly ILocationPermission _locationPermission;

        public ICommand StartUpdatesCommand { get; private set; }

        public LoginViewModel(IBackgroundWorker backgroundWorker, ILocationService locationService, ILocationPermission locationPermission) {
            _backgroundWorker = backgroundWorker;
            _locationService = locationService;
            _locationPermission = locationPermission;

            if(!_locationPermission.GetPermissionNotification()) {
                _locationPermission.SetPermissionNotification();
            }
        }

        private Task BackgroundWork() {
            // BeginInvokeOnMainThread only queues CreateGps(false) on the UI thread, so the task
            // returned below is already complete and does not wait for the GPS to be created.
            Device.BeginInvokeOnMainThread(() => {
                _locationService.CreateGps(false);
            });

            return Task.CompletedTask;
        }
    }
}
