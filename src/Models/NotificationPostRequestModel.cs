/*
 * Notification request body combining a PaginationModel with a
 * NotificationPostRequestFiltersModel.
 */
namespace QuataTix.Models
{
    public class NotificationPostRequestModel
    {
        public PaginationModel Pagination { get; set; }
        public NotificationPostRequestFiltersModel Filters { get; set; }
    }
}
