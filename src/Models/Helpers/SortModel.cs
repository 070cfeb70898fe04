/*
 * Sort field and direction. IsAscending defaults to true, so GetDirection returns "asc" unless it
 * is set to false, which gives "desc".
 */
namespace QuataTix.Models.Helpers
{
    public class SortModel
    {
        public bool IsAscending { get; set; } = true;
        public string Field { get; set; }

        public string GetDirection()
        {
            if (!IsAscending) return "desc";
            return "asc";
        }
    }
}
