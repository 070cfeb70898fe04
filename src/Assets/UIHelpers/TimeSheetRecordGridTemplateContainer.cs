/*
 * Attaches a TimeSheetDetailListModel and a date to an MR.Gestures StackLayout, both assigned by
 * the constructor.
 */
using System;
using MR.Gestures;
using QuataTix.Models;
namespace QuataTix.Assets.UIHelpers
{
    class TimeSheetRecordGridTemplateContainer : StackLayout
    {
        public TimeSheetDetailListModel TimeSheetRecord { get; set; }
        public DateTime Date { get; set; }

        public TimeSheetRecordGridTemplateContainer(TimeSheetDetailListModel timeSheetRecord, DateTime date)
        {
            TimeSheetRecord = timeSheetRecord;
            Date = date;
        }
    }
}
