/*
 * Builds a tile Grid with two rows and two columns for one expense report, exposed as
 * GridTemplate. isSelected switches the background and the text colour of all four labels from the
 * normal resource colours to the loginBtnColor background with white text. Row 0 shows the title
 * and the right-aligned total, and row 1 shows the date string and the entry count.
 */
using QuataTix.Models;
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    public class ExpenseReportFormGridTemplate
    {
        public Grid GridTemplate { get; set; }

        public ExpenseReportFormGridTemplate(ExpenseReportModel report, bool isSelected)
        {
            GridTemplate = new Grid();

            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 25 });
            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 20 });

            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition());
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition());

            GridTemplate.Padding = 10;

            Color backgroundColor = (Color)Application.Current.Resources["formFieldGreen"];
            Color textColor = (Color)Application.Current.Resources["obrolorPrimaryColor"];

            // Selection replaces only the two colours chosen above; the layout and the label
            // styles stay the same.
            if (isSelected)
            {
                backgroundColor = (Color)Application.Current.Resources["loginBtnColor"];
                textColor = Color.White;
            }

            GridTemplate.BackgroundColor = backgroundColor;

            var titleLabel = new Label { Text = report.Title, LineBreakMode = LineBreakMode.TailTruncation };
            titleLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            // A locally set TextColor takes precedence over any colour the tileTitle style sets.
            titleLabel.TextColor = textColor;
            GridTemplate.Children.Add(titleLabel, 0, 1, 0, 1);

            // TotalAmountString and DateString appear exactly as the model formats them.
            Label totalAmountLabel = new Label { Text = report.TotalAmountString, HorizontalTextAlignment = TextAlignment.End };
            totalAmountLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            totalAmountLabel.TextColor = textColor;
            GridTemplate.Children.Add(totalAmountLabel, 1, 2, 0, 1);

            Label dateLabel = new Label { Text = report.DateString };
            dateLabel.Style = (Style)Application.Current.Resources["tileSubtitle"];
            dateLabel.TextColor = textColor;
            GridTemplate.Children.Add(dateLabel, 0, 1, 1, 2);

            // The count is appended as it is, so 3 gives "Entries: 3".
            Label entriesLabel = new Label { Text = "Entries: " + report.NumberOfEntries, HorizontalTextAlignment = TextAlignment.End };
            entriesLabel.Style = (Style)Application.Current.Resources["tileSubtitle"];
            entriesLabel.TextColor = textColor;
            GridTemplate.Children.Add(entriesLabel, 1, 2, 1, 2);
        }
    }
}
