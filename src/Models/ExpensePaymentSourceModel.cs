/*
 * Names a payment source with a description and a byte reimbursable flag.
 */
namespace QuataTix.Models
{
    public class ExpensePaymentSourceModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public byte Reimbursable { get; set; }
    }
}
