/*
 * Each read or write opens its own SQLite connection at SxAppConfig.DatabaseLocation, finds the
 * UserModel row with the active user's Email and Environment, and then closes the connection.
 * Setters change both the in-memory active user and that row. Getters prefer the row and fall back
 * to the in-memory user.
 */
using System;
using SQLite;
using QuataTix.Helpers;
using QuataTix.Models;

namespace QuataTix.Services
{
    /// <summary>
    /// Keeps the permission flags on the active user's row (UserModel); with no active user nothing is granted.
    /// </summary>
    public class LocationPermission : ILocationPermission
    {
        public void SetPermissionLocation()
        {
            SaveUser(user => user.IsPermissionLocation = true);
        }

        public void SetPermissionLocationAlways()
        {
            SaveUser(user => user.IsPermissionLocationAlways = true);
        }

        public void SetPermissionNotification()
        {
            SaveUser(user => user.IsPermissionNotification = true);
        }

        /// <summary>
        /// Returns null when there is no active user, unlike GetPermissionNotification, which
        /// returns false in that case.
        /// </summary>
        public bool? GetPermissionLocation()
        {
            return ReadUser()?.IsPermissionLocation;
        }

        public bool? GetPermissionLocationAlways()
        {
            return ReadUser()?.IsPermissionLocationAlways;
        }

        public bool GetPermissionNotification()
        {
            return ReadUser()?.IsPermissionNotification == true;
        }

        public void DeclinePermissions()
        {
            // Clears only the two location flags; the notification flag keeps its value.
            SaveUser(user =>
            {
                user.IsPermissionLocation = false;
                user.IsPermissionLocationAlways = false;
            });
        }

        private UserModel ReadUser()
        {
            var activeUser = SxAppConfig.ActiveUser;
            if (activeUser == null)
                return null;

            SQLiteConnection activeDatabaseConnection = new SQLiteConnection(SxAppConfig.DatabaseLocation, true);
            UserModel user = activeDatabaseConnection.Table<UserModel>().Where(u => u.Email == activeUser.Email && u.Environment == activeUser.Environment).FirstOrDefault();
            activeDatabaseConnection.Close();
            // With no stored row the in-memory user answers, so a flag set while no row matched
            // still reads back from memory.
            return user ?? activeUser;
        }

        private void SaveUser(Action<UserModel> change)
        {
            var activeUser = SxAppConfig.ActiveUser;
            if (activeUser == null)
                return;

            // The change is applied to the in-memory user first, so it holds even when no row
            // matches; a matching row gets the same change and is updated, and a missing row is
            // not inserted.
            change(activeUser);
            SQLiteConnection activeDatabaseConnection = new SQLiteConnection(SxAppConfig.DatabaseLocation, true);
            UserModel user = activeDatabaseConnection.Table<UserModel>().Where(u => u.Email == activeUser.Email && u.Environment == activeUser.Environment).FirstOrDefault();
            if (user != null)
            {
                change(user);
                activeDatabaseConnection.Update(user);
            }
            activeDatabaseConnection.Close();
        }
    }
}
