/*
 * Contract for setting and reading location, always-on location and notification permissions, and
 * for declining them; the location getters may return null besides true or false.
 */
namespace QuataTix.Services
{
    public interface ILocationPermission
    {
        void SetPermissionLocation();
        void SetPermissionLocationAlways();
        void SetPermissionNotification();
        bool? GetPermissionLocation();
        bool? GetPermissionLocationAlways();
        bool GetPermissionNotification();
        void DeclinePermissions();
    }
}
