/*
 * Time sheet day entry with start and finish times, billable, time-off and allocated totals, week
 * number, status and its detail lines. The formatted totals return HTML-style markup strings.
 */
using System;
using System.Collections.Generic;

namespace QuataTix.Models
{
    public class TimeSheetListModel
    {
        public int Id { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Formats as abbreviated month, two-digit day, four-digit year and short weekday name,
        /// separated by commas.
        /// </summary>
        public string DateString => Date.ToString("MMM dd, yyyy, ddd");

        public string TimeStarted { get; set; }

        public string TimeFinished { get; set; }

        public string TimeRange => $"{TimeStarted} - {TimeFinished}";

        public int BillableTimeInHours { get; set; }

        public int BillableTimeInMinutes { get; set; }

        public int TotalBillableTimeInMinutes { get; set; }

        public string TotalBillableTimeFormatted { 
        
            get
            {
                // Zero gives a bold dash. Otherwise minutes are divided by 60 with integer
                // division, so 150 shows a bold 2 followed by a small h.
                if (TotalBillableTimeInMinutes == 0) return "<strong>-</strong>";
                return $"<strong>{TotalBillableTimeInMinutes / 60}</strong><span style='font-size:10'> h</span>";
            }
        }

        public int TimeOffInHours { get; set; }

        public int TimeOffInMinutes { get; set; }

        public int TotalTimeOffInMinutes { get; set; }

        public string TotalTimeOffFormatted
        {

            get
            {
                if (TotalTimeOffInMinutes == 0) return $"<strong>-</strong>";
                // Uses the same zero and whole-hour rule as billable time, but with a plain "h"
                // and no size span; the allocated total below matches this.
                return $"<strong>{TotalTimeOffInMinutes / 60}</strong>h";
            }           
        }

        public int TotalAllocatedTimeInMinutes { get; set; }

        public string TotalAllocatedTimeFormatted { 
            
            get 
            {

                if (TotalAllocatedTimeInMinutes == 0) return $"<strong>-</strong>";
                return $"<strong>{TotalAllocatedTimeInMinutes / 60}</strong>h";
            }
            
        }

        public int WeekNumber { get; set; }

        public List<TimeSheetDetailListModel> TimeSheetDetails { get; set; }

        public int StatusId { get; set; }

        public string Status { get; set; }
    }
}
