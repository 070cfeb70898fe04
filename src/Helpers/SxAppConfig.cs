/*
 * Static, app-wide state: database path, device id, active user, and whether the device counts as
 * a tablet based on Xamarin.Forms Device.Idiom.
 */
using QuataTix.Models;
using Xamarin.Forms;

namespace QuataTix.Helpers
{
    public static class SxAppConfig
    {
        private static string _deviceType;

        public static string DatabaseLocation { get; set; }

        public static string DeviceId { get; set; }

        public static UserModel ActiveUser { get; set; }

        public static void SetDeviceType()
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                _deviceType = "phone";
            }
            else
            {
                _deviceType = "tablet";
            }
        }

        public static void SetUser(UserModel user)
        {
            ActiveUser = user;
        }

        /// <summary>
        /// Returns false until SetDeviceType has run, because _deviceType starts null. Every
        /// non-phone idiom counts as a tablet.
        /// </summary>
        public static bool IsTablet()
        {
            return _deviceType == "tablet";
        }
    }
}
