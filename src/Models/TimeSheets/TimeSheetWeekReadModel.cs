/*
 * Week descriptor: number, first and last day, and a Name that defaults to an empty string rather
 * than null.
 */
using System;

namespace QuataTix.Models.TimeSheets
{
    public class TimeSheetWeekReadModel
    {
        public int WeekNumber { get; set; }
        public string Name { get; set; } = "";
        public DateTime WeekFirstDay { get; set; }
        public DateTime WeekLastDay { get; set; }
    }
}
