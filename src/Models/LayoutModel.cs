/*
 * SQLite row describing a layout. It holds enabled flags for check-in/out, projects, timesheets,
 * notifications and calendar. Each of these also has a nullable column and column span, and a
 * ChangesMade flag sits alongside them.
 */
using SQLite;

namespace QuataTix.Models
{
    public class LayoutModel
    {
        /// <summary>
        /// SQLite assigns Id on insert because of AutoIncrement.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsCheckInOutEnabled { get; set; }
        public bool IsProjectsEnabled { get; set; }
        public bool IsTimesheetsEnabled { get; set; }
        public bool IsNotificationsEnabled { get; set; }
        public bool IsCalendarEnabled { get; set; }
        public int? CheckInOutColumn { get; set; }
        public int? ProjectsColumn { get; set; }
        public int? TimesheetsColumn { get; set; }
        public int? NotificationsColumn { get; set; }
        public int? CalendarColumn { get; set; }
        public int? CheckInOutColumnSpan { get; set; }
        public int? ProjectsColumnSpan { get; set; }
        public int? TimesheetsColumnSpan { get; set; }
        public int? NotificationsColumnSpan { get; set; }
        public int? CalendarColumnSpan { get; set; }
        public bool ChangesMade { get; set; }

        /// <summary>
        /// A new layout is named "New Layout" and enables check-in/out alone. All ten column and
        /// span values are left null, and ChangesMade starts as true.
        /// </summary>
        public LayoutModel()
        {
            Name = "New Layout";
            IsCheckInOutEnabled = true;
            IsProjectsEnabled = false;
            IsTimesheetsEnabled = false;
            IsNotificationsEnabled = false;
            IsCalendarEnabled = false;
            CheckInOutColumn = null;
            ProjectsColumn = null;
            TimesheetsColumn = null;
            NotificationsColumn = null;
            CalendarColumn = null;
            CheckInOutColumnSpan = null;
            ProjectsColumnSpan = null;
            TimesheetsColumnSpan = null;
            NotificationsColumnSpan = null;
            CalendarColumnSpan = null;
            ChangesMade = true;
        }

    }
}
