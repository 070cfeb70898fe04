/*
 * Builds a two-row, three-column Grid that summarises one time sheet. In the top row the
 * uppercased date and the time range share one cell spanning all three columns and are told apart
 * by left and right alignment. The bottom row shows billable, time-off and allocated totals, each
 * turned from minutes into a "label: value" formatted string with the same hour/minute rule. Each
 * construction also parses an inline CSS stylesheet and adds it to application-wide resources. The
 * container class is a gesture-enabled StackLayout that only stores the TimeSheetListModel it was
 * given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuataTix.Models;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;


namespace QuataTix.Assets.UIHelpers
{
    class TimeSheetSummaryGridTemplate
    {
        public Grid GridTemplate { get; set; }
        
       

        public TimeSheetSummaryGridTemplate(TimeSheetListModel timesheet)
        {

            // The reader is disposed once StyleSheet.FromReader has parsed it. The parsed sheet
            // goes into Application.Current.Resources, so it reaches the whole application and not
            // only this grid, and this happens on every construction.
            using (var stylesheet = new StringReader(".test { color:red; }"))
            {
                Application.Current.Resources.Add(StyleSheet.FromReader(stylesheet));
            }

            // ColumnDefinition and RowDefinition default to a width or height of one star, so the
            // three columns are equal and the two rows split the height evenly.
            GridTemplate = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition()
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition(),
                    new ColumnDefinition()
                },
                Padding=10
            };

            var Date = new Label
            {
                Text = timesheet.DateString.ToUpper(),
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Application.Current.Resources["tileTitle"] as Style),
                FontAttributes = FontAttributes.Bold,
                FontSize=20,
                TextColor = Color.White
            };
            // The date spans columns 0 to 3 in row 0, the full width of the header.
            GridTemplate.Children.Add(Date, 0, 3, 0, 1);

            var Timerange = new Label()
            {
                Text = timesheet.TimeRange,
                FontSize=12,
                HorizontalTextAlignment = TextAlignment.End,
                Style = (Application.Current.Resources["timeSheetSummaryText"] as Style),

               
        };
            // The time range takes the same cell as the date and overlaps it. It stays readable
            // only because the date is start-aligned and the range is end-aligned.
            GridTemplate.Children.Add(Timerange, 0, 3, 0, 1);

            //Billablelabel
            FormattedString Billable = new FormattedString();

            Span BillableTitle = new Span() { Text = "Billable: "};
            // A dash is shown when the total is zero or negative, because neither branch below
            // matches those values.
            string BillableFormatted = "-";
            // The hours come from division by 60 and the minutes from the remainder. For an
            // integer count, 135 gives "2h 15m", exactly 60 gives "1h 0m", and 45 takes the else
            // branch to "45m".
            if (timesheet.TotalBillableTimeInMinutes >= 60)
            {
                BillableFormatted = (timesheet.TotalBillableTimeInMinutes / 60).ToString() + "h " + (timesheet.TotalBillableTimeInMinutes % 60).ToString() + "m";
            }
            else if (timesheet.TotalBillableTimeInMinutes > 0) 
            {
                BillableFormatted = timesheet.TotalBillableTimeInMinutes.ToString() + "m";
            }
            // The bold, larger value span follows the plain title span inside one label, so the
            // two read as "Billable: 2h 15m".
            Span BillableData = new Span() { Text = BillableFormatted, FontAttributes = FontAttributes.Bold, FontSize = 14  };

            Billable.Spans.Add(BillableTitle);
            Billable.Spans.Add(BillableData);

         



            // The label carries both a StyleClass for stylesheet matching and an explicit Style
            // taken from resources.
            var BillableTimelbl = new Label
            {
                FormattedText = Billable,
                StyleClass = new List<string>() { "timeSheetSummaryLbl" },

                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Application.Current.Resources["timeSheetSummaryText"] as Style),
               
            };
            // Placed in row 1, column 0, start-aligned, so billable time sits at the left of the
            // bottom row.
            GridTemplate.Children.Add(BillableTimelbl, 0, 1, 1, 2);

            //Time Off Label

            FormattedString TimeOff = new FormattedString();

            Span TimeOffTitle = new Span() { Text = "Time Off: " };
            // This uses the same dash, hour and minute rules as the billable block, applied to
            // TotalTimeOffInMinutes.
            string TimeOffFormatted = "-";
            if (timesheet.TotalTimeOffInMinutes >= 60)
            {
                TimeOffFormatted = (timesheet.TotalTimeOffInMinutes / 60).ToString() + "h " + (timesheet.TotalTimeOffInMinutes % 60).ToString() + "m";
            }
            else if (timesheet.TotalTimeOffInMinutes > 0)
            {
                TimeOffFormatted = timesheet.TotalTimeOffInMinutes.ToString() + "m";
            }
            Span TimeOffData = new Span() { Text = TimeOffFormatted, FontAttributes = FontAttributes.Bold, FontSize = 14 };

            TimeOff.Spans.Add(TimeOffTitle);
            TimeOff.Spans.Add(TimeOffData);

            var TimeOfflbl = new Label
            {
                FormattedText = TimeOff,
                StyleClass = new List<string>() { "timeSheetSummaryLbl" },
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Application.Current.Resources["timeSheetSummaryText"] as Style),
             
            };
            // Column 1 with centre alignment puts time off in the middle of the bottom row.
            GridTemplate.Children.Add(TimeOfflbl, 1, 2, 1, 2);


            //Allocated Time Off Label

            FormattedString Allocated = new FormattedString();

            Span AllocatedTitle = new Span() { Text = "Allocated: " };
            // This uses the same formatting rules again, applied to TotalAllocatedTimeInMinutes.
            string AllocatedFormatted = "-";
            if (timesheet.TotalAllocatedTimeInMinutes >= 60)
            {
                AllocatedFormatted = (timesheet.TotalAllocatedTimeInMinutes / 60).ToString() + "h " + (timesheet.TotalAllocatedTimeInMinutes % 60).ToString() + "m";
            }
            else if (timesheet.TotalAllocatedTimeInMinutes > 0)
            {
                AllocatedFormatted = timesheet.TotalAllocatedTimeInMinutes.ToString() + "m";
            }
            Span AllocatedTimeData = new Span() { Text = AllocatedFormatted, FontAttributes = FontAttributes.Bold, FontSize =14 };

            Allocated.Spans.Add(AllocatedTitle);
            Allocated.Spans.Add(AllocatedTimeData);

           



            var Allocatedlbl = new Label
            {
                FormattedText = Allocated,
                StyleClass = new List<string>() { "timeSheetSummaryLbl" },
                HorizontalTextAlignment = TextAlignment.End,
                Style = (Application.Current.Resources["timeSheetSummaryText"] as Style),

            };
            // Column 2 with end alignment finishes the row, so the three totals read left, centre
            // and right.
            GridTemplate.Children.Add(Allocatedlbl, 2, 3, 1, 2);





        }
    }

    /// <summary>
    /// This StackLayout derives from MR.Gestures and keeps a reference to the given
    /// TimeSheetListModel in TimeSheet; its constructor adds no child views.
    /// </summary>
    class TimeSheetSummaryGridTemplateContainer : MR.Gestures.StackLayout
    {

        public TimeSheetListModel TimeSheet { get; set; }
        public TimeSheetSummaryGridTemplateContainer(TimeSheetListModel timeSheet) 
        {
            TimeSheet = timeSheet;
        }
    }
}
