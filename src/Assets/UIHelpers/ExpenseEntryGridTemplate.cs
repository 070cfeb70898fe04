/*
 * Builds a tile Grid with three rows and two columns for one expense entry, exposed as
 * GridTemplate, taking its colour and label styles from the application resources. Row 0 holds the
 * title and the right-aligned total, row 1 the description across both columns, and row 2 the
 * client name and the right-aligned date.
 */
using System;
using QuataTix.Models;
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    public class ExpenseEntryGridTemplate
    {
        public Grid GridTemplate { get; set; }

        public ExpenseEntryGridTemplate(ExpenseEntryModel expense)
        {
            GridTemplate = new Grid();

            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 25 });
            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 20 });
            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 20 });

            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition());
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition());

            // The resource indexer and the casts run when the tile is built, so a missing key or a
            // value of the wrong type throws here.
            GridTemplate.BackgroundColor = (Color)Application.Current.Resources["systemxSecondaryColor"];
            GridTemplate.Padding = 10;

            var titleLabel = new Label { Text = expense.Title, LineBreakMode = LineBreakMode.TailTruncation };
            titleLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            // Children.Add(view, left, right, top, bottom) takes exclusive ends, so 0, 1, 0, 1 is
            // column 0, row 0.
            GridTemplate.Children.Add(titleLabel, 0, 1, 0, 1);

            // The n format adds group separators and two decimals in the current culture; for
            // example, 1234.5 becomes $1,234.50 in en-US.
            Label totalAmountLabel = new Label { Text = "$" + String.Format("{0:n}", expense.TotalAmount), HorizontalTextAlignment = TextAlignment.End };
            totalAmountLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            GridTemplate.Children.Add(totalAmountLabel, 1, 2, 0, 1);

            Label descriptionLabel = new Label { Text = expense.Description, LineBreakMode = LineBreakMode.TailTruncation };
            descriptionLabel.Style = (Style)Application.Current.Resources["tileSubtitle"];
            // Columns 0 to 2 make the description span both columns of row 1.
            GridTemplate.Children.Add(descriptionLabel, 0, 2, 1, 2);

            // A null Client gives null label text instead of throwing.
            Label clientLabel = new Label { Text = expense.Client?.Name, LineBreakMode = LineBreakMode.TailTruncation };
            clientLabel.Style = (Style)Application.Current.Resources["tileSubtitle"];
            GridTemplate.Children.Add(clientLabel, 0, 1, 2, 3);

            // The abbreviated month name comes from the current culture and is upper-cased after
            // formatting.
            Label dateLabel = new Label { Text = expense.ExpenseDate.ToString("MMM dd, yyyy").ToUpper(), HorizontalTextAlignment = TextAlignment.End };
            dateLabel.Style = (Style)Application.Current.Resources["tileSubtitle"];
            GridTemplate.Children.Add(dateLabel, 1, 2, 2, 3);
        }
    }
}
