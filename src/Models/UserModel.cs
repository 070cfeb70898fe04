/*
 * SQLite row for a user account: environment, token with expiration date, email, name and manager
 * flag. It also holds three nullable permission flags for location, location-always and
 * notification.
 */
using System;
using SQLite;

namespace QuataTix.Models
{
    public class UserModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Environment { get; set; }

        public string Token { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public bool IsManager { get; set; }

        public DateTime TokenExpirationDate { get; set; }

        public bool? IsPermissionLocation { get; set; }

        public bool? IsPermissionLocationAlways { get; set; }

        public bool? IsPermissionNotification { get; set; }
    }
}
