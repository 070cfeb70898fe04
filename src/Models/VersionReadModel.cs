/*
 * Holds version strings for the Android and iOS mobile apps.
 */
namespace QuataTix.Models
{
    public class VersionReadModel
    {
        public string MobileVersionAndroid { get; set; }
        public string MobileVersionIos { get; set; }
    }
}
