/*
 * Three flags returned for a GPS submission: IsCheckedIn, IsIn and IsPrompt.
 */
namespace QuataTix.Models.Workers
{
    public class WorkerGpsReturnModel
    {
        public bool IsCheckedIn { get; set; }
        public bool IsIn { get; set; }
        public bool IsPrompt { get; set; }
    }
}
