/*
 * A list of time sheet entries together with a Total count.
 */
using System.Collections.Generic;

namespace QuataTix.Models.TimeSheets
{
    public class TimeSheetPaginationReadModel
    {
        public int Total { get; set; }

        public List<TimeSheetListModel> Data { get; set; }
    }
}
