/*
 * Describes an expense type with name, description, account code, and integer ShowOnListing and
 * Enabled flags.
 */
namespace QuataTix.Models
{
    public class ExpenseTypeModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string GlAccountCode { get; set; }
        public int ShowOnListing { get; set; }
        public int Enabled { get; set; }
    }
}
