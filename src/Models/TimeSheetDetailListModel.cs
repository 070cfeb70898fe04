/*
 * Time sheet detail line with client, project, task and service references. It adds display
 * helpers for title, task, complimentary marker, shift letter and duration.
 */
namespace QuataTix.Models
{
    public class TimeSheetDetailListModel
    {
        public int Id { get; set; }
        public int TimeAttendanceId { get; set; }
        public int? ClientId { get; set; }
        public string ClientName { get; set; }
        public int ProjectId { get; set; }
        public string ProjectUniqueId { get; set; }
        public string ProjectName { get; set; }
        public string ProjectTitle => $"{ProjectUniqueId}: {ProjectName}";

        public int? ProjectTaskId { get; set; }

        public string ProjectTaskName { get; set; }

        public string ProjectTaskNameString
        {
            get
            {
                // A null or empty task name gives an empty string; "Design" becomes "(Design)".
                if (string.IsNullOrEmpty(ProjectTaskName)) {
                    return "";
                }
                return $"({ProjectTaskName})";
            }
        }
        public int? ServiceId { get; set; }
        public string ServiceName { get; set; }
        public int? ServiceTaskId { get; set; }
        public string ServiceTaskName { get; set; }
        public int TimeSpentInHours { get; set; }
        public int TimeSpentInMin { get; set; }
        public string DescriptionOfActivities { get; set; }
        public short ComplimentaryWork { get; set; }
        public string ComplimentaryWorkString
        {
            get
            {
                // Only the value 1 yields "C"; every other value yields an empty string.
                if (ComplimentaryWork == 1) return "C";
                return "";
            }
        }
        public string WorkShift { get; set; }

        public string WorkShiftLetter
        {

            get
            {
                // Matches exact text only: "Regular Hours" gives "R" and "After Hours" gives "A".
                // Anything else, including null, falls through to "WE".
                if (WorkShift == "Regular Hours") return "R";
                if (WorkShift == "After Hours") return "A";
                return "WE";
            }
           
        }
        public int DisplayOrder { get; set; }
        public string TotalTimeFormatted { 
            get
            {
                // Whole hours drop the minutes part (2h 0m gives "2h"), and hours with minutes
                // give "2h 15m". Zero hours print minutes only, so 0h 0m gives "0m".
                if (TimeSpentInHours > 0 && TimeSpentInMin == 0) return $"{TimeSpentInHours}h";
                if (TimeSpentInHours > 0 && TimeSpentInMin > 0) return $"{TimeSpentInHours}h {TimeSpentInMin}m";
                return $"{TimeSpentInMin}m";
            } 
        }
    }
}
