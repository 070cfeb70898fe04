/*
 * Pairs a check-in and a check-out TimeSheetCheckReadModel.
 */
namespace QuataTix.Models.TimeSheets
{
    public class TImeSheetCheckInOutReadModel
    {
        public TimeSheetCheckReadModel CheckIn { get; set; }
        public TimeSheetCheckReadModel CheckOut { get; set; }
    }
}
