/*
 * A StackLayout tagged with the ExpenseEntryModel it displays; the constructor only stores the
 * model and adds no child views.
 */
using MR.Gestures;
using QuataTix.Models;
namespace QuataTix.Assets.UIHelpers
{
    public class ExpenseEntryGridTemplateContainer : StackLayout
    {
        public ExpenseEntryModel ExpenseEntry { get; set; }

        public ExpenseEntryGridTemplateContainer(ExpenseEntryModel expenseEntry)
        {
            ExpenseEntry = expenseEntry;
        }
    }
}
