/*
 * Builds a one-row Xamarin.Forms Grid that shows a single time-sheet detail record as four labels:
 * client name, shift letter, complimentary-work text and formatted total time. The constructor
 * does all the work, and callers read GridTemplate afterwards. Every label gets its Style from the
 * "tileTitle" entry in Application.Current.Resources; the "as Style" cast yields null if that
 * entry is not a Style.
 */
using QuataTix.Models;
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    class TimeSheetRecordGridTemplateSmall
    {
        public Grid GridTemplate { get; set; }

        public TimeSheetRecordGridTemplateSmall(TimeSheetDetailListModel record)
        {
            // The star widths share space in the ratio 4.5:1:1:1.5, out of 8 parts. For example,
            // 300 units left after the 10-unit padding on each side give 168.75 to the client,
            // 37.5 each to shift and complimentary, and 56.25 to the total.
            GridTemplate = new Grid()
            {
                ColumnDefinitions = 
                {
                    new ColumnDefinition() {Width = new GridLength(4.5,GridUnitType.Star)},
                    new ColumnDefinition(){Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition(){Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition(){Width = new GridLength(1.5, GridUnitType.Star)}
                },
                Padding = 10
            };

            var ClientName = new Label
            {
                Text = record.ClientName,
                HorizontalTextAlignment = TextAlignment.Start,
              
                Style = (Application.Current.Resources["tileTitle"] as Style)
            };
            // No RowDefinitions are declared, so the Grid supplies row 0. The arguments are left,
            // right, top and bottom, with right and bottom exclusive, so each label fills exactly
            // one cell.
            GridTemplate.Children.Add(ClientName, 0, 1, 0, 1);

            var ShiftType = new Label
            {
                Text = record.WorkShiftLetter,
                HorizontalTextAlignment = TextAlignment.Center,
              
                Style = (Application.Current.Resources["tileTitle"] as Style)
            };
            // String == is an ordinal, case-sensitive comparison, so only the exact text "WE"
            // turns red; "we" or " WE" stay the default colour.
            if (record.WorkShiftLetter == "WE")
            {
                ShiftType.TextColor = Color.Red;
            }
            GridTemplate.Children.Add(ShiftType, 1, 2, 0, 1);

            // This label is red whatever its text is, unlike the shift label, which is red only
            // conditionally.
            var Complimentary = new Label
            {
                Text = record.ComplimentaryWorkString,
                TextColor = Color.Red,
                HorizontalTextAlignment = TextAlignment.Center,
           
                Style = (Application.Current.Resources["tileTitle"] as Style)
            };
            GridTemplate.Children.Add(Complimentary, 2, 3, 0, 1);

            var TotalTime = new Label
            {
                Text = record.TotalTimeFormatted,
                HorizontalTextAlignment = TextAlignment.End,
           
                Style = (Application.Current.Resources["tileTitle"] as Style),
               
            };
            // End alignment in the last column keeps the total flush with the right edge of the
            // row.
            GridTemplate.Children.Add(TotalTime, 3, 4, 0, 1);
        }
    }
}
