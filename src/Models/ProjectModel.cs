/*
 * Project list item that pairs raw numeric fields with read-only display strings. Most of those
 * strings turn zero into "-" and otherwise print the number with a unit or marker.
 */
using System;

namespace QuataTix.Models
{
    public class ProjectModel
    {
        public int Id { get; set; }

        public string ProjectId { get; set; }

        public int? ClientId { get; set; }

        public string ProjectName { get; set; }

        public bool IsAcknowledged { get; set; }

        /// <summary>
        /// Joins id and name with a colon; ProjectId "P7" and name "Site" give "P7: Site".
        /// </summary>
        public string ProjectTitle => $"{ProjectId}: {ProjectName}";

        public string AssignedToWorkerName { get; set; }

        public DateTime? DeadLine { get; set; }

        public string DeadLineString
        {
            get
            {
                // A null deadline and the year-1 default date both read as unset. Otherwise the
                // date prints as "DL: " plus the abbreviated month, two-digit day and four-digit
                // year.
                if (DeadLine == null || DeadLine == new DateTime(1, 1, 1)) return "(Deadline not set)";
                var dl = (DateTime)DeadLine;
                return $"DL: {dl:MMM dd, yyyy}";
            }
        }

        public int ProjectTaskCount { get; set; }
        public string ProjectTaskCountString
        {
            get
            {
                // Zero tasks show "-". The worker and file counts below follow the same rule.
                if (ProjectTaskCount == 0) return "-";
                return ProjectTaskCount.ToString();
            }
        }

        public int ProjectWorkerCount { get; set; }
        public string ProjectWorkerCountString
        {
            get
            {
                if (ProjectWorkerCount == 0) return "-";
                return ProjectWorkerCount.ToString();
            }
        }

        public int PriorityId { get; set; }
        public string PriorityIdString
        {
            get
            {
                if (PriorityId == 0) return "-";
                // Priority 0 shows "-", 11 shows "E", and any other value prints as its number.
                if (PriorityId == 11) return "E";
                return PriorityId.ToString();
            }
        }

        public int ProjectStatusId { get; set; }
        public int TimeAttendanceDetailsMinuteTotal { get; set; }
        public string TimeAttendanceDetailsMinuteTotalString
        {
            get
            {
                if (TimeAttendanceDetailsMinuteTotal == 0) return "-";
                // Integer division keeps whole hours only: 150 minutes shows "2h", 60 shows "1h",
                // and 45 shows "45m".
                if (TimeAttendanceDetailsMinuteTotal >= 60) return $"{(TimeAttendanceDetailsMinuteTotal / 60)}h";
                return $"{TimeAttendanceDetailsMinuteTotal}m";
            }
        }
        public int Completion { get; set; }

        public DateTime Modified { get; set; }
        public string CompletionString
        {
            get
            {
                if (Completion == 0) return "-";
                // A completion of 75 shows "75%"; zero shows "-".
                return $"{Completion}%";
            }
        }

        public int FilesCount { get; set; }
        public string FilesCountString
        {
            get
            {
                if (FilesCount == 0) return "-";
                return FilesCount.ToString();
            }
        }

        public string PriorityColor { get; set; }
        public string PriorityTextColor { get; set; }

        public string Description { get; set; }
        public int Enabled { get; set; }
        public int AssignedToWorkerId { get; set; }
    }
}
