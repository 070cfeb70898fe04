/*
 * Describes one expense entry in a report, with its date, amounts, client and expense type; Title
 * builds a display label from these.
 */
using System;

namespace QuataTix.Models
{
    public class ExpenseEntryModel
    {
        public int Id { get; set; }
        /// <summary>
        /// Reads ExpenseType.Name, so it throws when ExpenseType is null; for example, Id 7 with
        /// type name "Meals" gives "Receipt-7: Meals".
        /// </summary>
        public string Title { get
            {
                return "Receipt-" + Id + ": " + ExpenseType.Name;
            } }
        public int ReportId { get; set; }
        public DateTime ExpenseDate { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal Kilometer { get; set; }
        public string Description { get; set; }
        public ClientModel Client { get; set; }
        public ExpenseTypeSimpleModel ExpenseType { get; set; }
    }
}
