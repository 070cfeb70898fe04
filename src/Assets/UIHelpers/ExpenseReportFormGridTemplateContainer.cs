/*
 * A StackLayout that keeps the ExpenseReportModel it stands for; its constructor only stores that
 * model and adds no child views.
 */
using MR.Gestures;
using QuataTix.Models;
namespace QuataTix.Assets.UIHelpers
{
    public class ExpenseReportFormGridTemplateContainer : StackLayout
    {
        public ExpenseReportModel ExpenseReport { get; set; }

        public ExpenseReportFormGridTemplateContainer(ExpenseReportModel expenseReport)
        {
            ExpenseReport = expenseReport;
        }
    }
}
