/*
 * Day submission data: id, date, start and finish as strings, and time off split into hours and
 * minutes.
 */
using System;

namespace QuataTix.Models
{
    public class TimeSheetListSubmitModel
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public string Started { get; set; }
        public string Finished { get; set; }
        public int TimeOffInHours { get; set; }
        public int TimeOffInMinutes { get; set; }
    }
}
