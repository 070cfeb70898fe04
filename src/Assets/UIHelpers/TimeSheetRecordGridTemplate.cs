/*
 * Builds a three-row time-sheet tile from a TimeSheetDetailListModel. Row 0 holds title and id
 * beside the task name, row 1 a one-line description, and row 2 client, shift, complimentary work
 * and total time. The description is reduced from markup to its first paragraph before display.
 * Styles come from Application.Current.Resources, and the layout lives in GridTemplate.
 */
using System;
using QuataTix.Models;
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    class TimeSheetRecordGridTemplate : Grid
    {
        public Grid GridTemplate { get; set; } = null;

        public TimeSheetRecordGridTemplate(TimeSheetDetailListModel record)
        {
            GridTemplate = new Grid();

            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 25 });
            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 20 });
            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 20 });

            // Star weights 4.5:1:1:1.5 out of 8 give the client column 56.25% of the width and
            // 12.5%, 12.5% and 18.75% to the rest.
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4.5, GridUnitType.Star) });
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });

            GridTemplate.Padding = 10;

            // The nested grid lets the id take only its natural width (Auto), while the title
            // fills and truncates in the remaining space.
            var titleIdGrid = new Grid();
            titleIdGrid.ColumnDefinitions.Add(new ColumnDefinition());
            titleIdGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            GridTemplate.Children.Add(titleIdGrid, 0, 4, 0, 1);

            var titleLabel = new Label { Text = record.ProjectTitle, LineBreakMode = LineBreakMode.TailTruncation };
            titleLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            titleIdGrid.Children.Add(titleLabel, 0, 1, 0, 1);

            var projectIdLabel = new Label
            {
                Text = record.Id.ToString()
            };
            projectIdLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            projectIdLabel.FontAttributes = FontAttributes.None;
            projectIdLabel.TextColor = Color.Gray;
            titleIdGrid.Children.Add(projectIdLabel, 1, 2, 0, 1);

            // This shares row 0 across all columns with the title grid. End alignment places the
            // task name on the right.
            Label taskLabel = new Label { Text = record.ProjectTaskName, HorizontalTextAlignment = TextAlignment.End, LineBreakMode = LineBreakMode.TailTruncation };
            taskLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            GridTemplate.Children.Add(taskLabel, 0, 4, 0, 1);

            string description = "";
            try
            {
                // "<p>Fixed pump</p><p>Tested</p>" becomes "Fixed pump</p>Tested</p>", which
                // splits to "Fixed pump". A null description throws here, and the catch then
                // assigns null.
                description = record.DescriptionOfActivities.Replace("<p>", "").Split(new string[] { "</p>" }, StringSplitOptions.None)[0];
            } catch (Exception ex)
            {
                description = record.DescriptionOfActivities;
            }
            // The null-conditional keeps a null description null instead of throwing again.
            description = description?.Replace("&nbsp;", "");

            Label subtitleLabel = new Label {
                Text = description, TextType = TextType.Text, LineBreakMode = LineBreakMode.TailTruncation
            };
            subtitleLabel.Style = (Style)Application.Current.Resources["tileSubtitle"];
            GridTemplate.Children.Add(subtitleLabel, 0, 4, 1, 2);

            Label clientLabel = new Label { Text = record.ClientName, HorizontalTextAlignment = TextAlignment.Start };
            clientLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            GridTemplate.Children.Add(clientLabel, 0, 1, 2, 3);

            Label shiftLabel = new Label { Text = record.WorkShiftLetter, HorizontalTextAlignment = TextAlignment.Center };
            shiftLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            // Only the exact string "WE" is coloured red. Other shift letters keep the style's
            // colour.
            if (record.WorkShiftLetter == "WE")
            {
                shiftLabel.TextColor = Color.Red;
            }
            GridTemplate.Children.Add(shiftLabel, 1, 2, 2, 3);

            // The complimentary-work text is always red and centred in its narrow column.
            Label complimentaryWorkLabel = new Label { Text = record.ComplimentaryWorkString, TextColor = Color.Red, HorizontalTextAlignment = TextAlignment.Center };
            complimentaryWorkLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            GridTemplate.Children.Add(complimentaryWorkLabel, 2, 3, 2, 3);

            Label timeLabel = new Label { Text = record.TotalTimeFormatted, HorizontalTextAlignment = TextAlignment.End };
            timeLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            GridTemplate.Children.Add(timeLabel, 3, 4, 2, 3);
        }
    }
}
