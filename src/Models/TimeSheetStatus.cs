/*
 * Timesheet states numbered from 1, so default(TimeSheetStatus), which is 0, names no state.
 */
namespace QuataTix.Models
{
    public enum TimeSheetStatus
    {
        Open = 1,
        Closed = 2,
        Submitted = 3
    }
}
