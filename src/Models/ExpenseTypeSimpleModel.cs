/*
 * Reduced expense type holding only Id, Name and the integer Enabled flag.
 */
namespace QuataTix.Models
{
    public class ExpenseTypeSimpleModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Enabled { get; set; }
    }
}
