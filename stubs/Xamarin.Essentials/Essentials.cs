// Stand-in for Xamarin.Essentials: the device's position (set by the host's `location LAT LON`), a browser that
// shows what it opens, the app's version and the permission types.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        // Where the device is; null while it has no fix. The host sets it.
        public static Location Fix { get; set; }

        public static Task<Location> GetLocationAsync()
        {
            return Task.FromResult(Fix);
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("browser: " + uri);
            return Task.FromResult(true);
        }
    }

    public static class AppInfo
    {
        public static string VersionString => "1.0.0";
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => AppInfo.VersionString;
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePlatformPermission
        {
        }
    }
}
