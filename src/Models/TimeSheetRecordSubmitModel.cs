/*
 * Time sheet entry data: project and client ids, duration split into hours and minutes, a
 * complimentary flag as a short, a description, an optional date and shift text.
 */
using System;

namespace QuataTix.Models
{
    public class TimeSheetRecordSubmitModel
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public int ClientId { get; set; }
        public int DurationHours { get; set; }
        public int DurationMinutes { get; set; }
        public short IsComplimentary { get; set; }
        public string Description { get; set; }
        public DateTime? TimeAttendanceDate { get; set; }
        public string WorkShift { get; set; }
    }
}
