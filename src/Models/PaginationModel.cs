/*
 * Paging settings: page number, page size, sort direction and search text.
 */
namespace QuataTix.Models
{
    public class PaginationModel
    {
        public bool IsAscending { get; set; }
        public int PageSize { get; set; }
        public int Page { get; set; }
        public string Search { get; set; }
    }
}
