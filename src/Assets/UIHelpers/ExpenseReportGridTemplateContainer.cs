/*
 * A StackLayout that holds a reference to one ExpenseReportModel; the constructor only stores it
 * and creates no child views.
 */
using MR.Gestures;
using QuataTix.Models;
namespace QuataTix.Assets.UIHelpers
{
    public class ExpenseReportGridTemplateContainer : StackLayout
    {
        public ExpenseReportModel ExpenseReport { get; set; }

        public ExpenseReportGridTemplateContainer(ExpenseReportModel expenseReport)
        {
            ExpenseReport = expenseReport;
        }
    }
}
