/*
 * Builds a three-row project tile coloured by the project's priority, and also flashes it when the
 * project changed recently without being acknowledged. Rows hold the title, then the assignee and
 * deadline, then a strip of icon/count pairs beside completion and priority id. The layout lives
 * in GridTemplate rather than in this Grid's own children. When the change check passes, a
 * long-running task alternates the background between yellow and the priority colour once per
 * second, for up to 300 seconds or until the project is acknowledged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuataTix.Models;
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    public class ProjectGridTemplate : Grid
    {
        /// <summary>
        /// Set in the constructor. The flash loop changes only its BackgroundColor, through the
        /// main thread.
        /// </summary>
        public Grid GridTemplate { get; set; } = null;
        public ProjectModel Project { get; set; }

        /// <summary>
        /// acknowledgedOn is compared with project.Modified to decide whether the latest change
        /// still needs attention.
        /// </summary>
        public ProjectGridTemplate(ProjectModel project, DateTime acknowledgedOn)
        {
            GridTemplate = new Grid();
            // Fixed row heights of 25, 20 and 30 give every tile the same height, whatever the
            // text length.
            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 25 });
            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 20 });
            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 30 });

            // Three star columns share the width left after the fixed 60 and 20 columns. Those two
            // hold the completion and priority labels in the last row.
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition());
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition());
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition());
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition() { Width = 60 });
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition() { Width = 20 });

            // PriorityColor and PriorityTextColor are parsed as hex colour strings. The background
            // colour is also what FlipTileColor restores after a highlight.
            GridTemplate.BackgroundColor = Color.FromHex(project.PriorityColor);
            GridTemplate.Padding = 10;
            Project = project;
            Color textColor = Color.FromHex(project.PriorityTextColor);

            var titleLabel = new Label { Text = project.ProjectTitle, LineBreakMode = LineBreakMode.TailTruncation };
            titleLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            titleLabel.TextColor = textColor;
            GridTemplate.Children.Add(titleLabel, 0, 5, 0, 1);

            Label assignedToLabel = new Label { Text = project.AssignedToWorkerName };
            assignedToLabel.Style = (Style)Application.Current.Resources["tileSubtitle"];
            assignedToLabel.TextColor = textColor;
            GridTemplate.Children.Add(assignedToLabel, 0, 5, 1, 2);

            // This spans the same cell as the assignee label, and End alignment pushes it to the
            // right so both share row 1. The deadline text is upper-cased and must be non-null.
            Label deadlineLabel = new Label { Text = project.DeadLineString.ToUpper(), HorizontalTextAlignment = TextAlignment.End, TextColor = textColor, FontSize = 14 };
            GridTemplate.Children.Add(deadlineLabel, 0, 5, 1, 2);

            // Covers the three star columns of the bottom row. Glyph labels and their count labels
            // alternate inside it, each styled from application resources.
            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            GridTemplate.Children.Add(stackLayout, 0, 3, 2, 3);

            var filesIconLabel = new Label { Text = "\uE801", TextColor = textColor };
            filesIconLabel.Style = (Style)Application.Current.Resources["tileIconStyle"];
            stackLayout.Children.Add(filesIconLabel);

            var fileCountLabel = new Label { Text = project.FilesCountString, TextColor = textColor };
            fileCountLabel.Style = (Style)Application.Current.Resources["iconLabel"];
            stackLayout.Children.Add(fileCountLabel);

            var taskIconLabel = new Label { Text = "\uF15B", TextColor = textColor };
            taskIconLabel.Style = (Style)Application.Current.Resources["tileIconStyle"];
            stackLayout.Children.Add(taskIconLabel);

            var taskCounterLabel = new Label { Text = project.ProjectTaskCountString, TextColor = textColor};
            taskCounterLabel.Style = (Style)Application.Current.Resources["iconLabel"];
            stackLayout.Children.Add(taskCounterLabel);

            var workerIconLabel = new Label { Text = "\uE803", TextColor = textColor };
            workerIconLabel.Style = (Style)Application.Current.Resources["tileIconStyle"];
            stackLayout.Children.Add(workerIconLabel);

            var workerCounterLabel = new Label { Text = project.ProjectWorkerCountString, TextColor = textColor };
            workerCounterLabel.Style = (Style)Application.Current.Resources["iconLabel"];
            stackLayout.Children.Add(workerCounterLabel);

            var timerIconLabel = new Label { Text = "\uE800", TextColor = textColor };
            timerIconLabel.Style = (Style)Application.Current.Resources["tileIconStyle"];
            stackLayout.Children.Add(timerIconLabel);

            var taskTimerCounterLabel = new Label { Text = project.TimeAttendanceDetailsMinuteTotalString, TextColor = textColor };
            taskTimerCounterLabel.Style = (Style)Application.Current.Resources["iconLabel"];
            stackLayout.Children.Add(taskTimerCounterLabel);

			// Column 3 is the fixed 60-unit column.
			Label percentLabel = new Label { Text = project.CompletionString, FontSize = 17, VerticalTextAlignment = TextAlignment.Center };
            percentLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            percentLabel.TextColor = textColor;
            GridTemplate.Children.Add(percentLabel, 3, 4, 2, 3);

            // Column 4 is the fixed 20-unit column.
            Label priorityLabel = new Label { Text = project.PriorityIdString, FontSize = 17, VerticalTextAlignment = TextAlignment.Center };
			priorityLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            priorityLabel.TextColor = textColor;
            GridTemplate.Children.Add(priorityLabel, 4, 5, 2, 3);

            // Both conditions must hold. For example, a project modified 120 seconds ago (under
            // 300) and acknowledged before that change will flash. If it was acknowledged after
            // the change, acknowledgedOn is not earlier and nothing runs.
            if ((DateTime.Now - project.Modified).TotalSeconds < 300 && acknowledgedOn < project.Modified)
            {
                // LongRunning hints at a dedicated thread, because the loop blocks with
                // Thread.Sleep for up to five minutes.
                Task.Factory.StartNew(() => {
                    TriggerUpdatedProject(project);
                }, TaskCreationOptions.LongRunning);
            }
        }

        void TriggerUpdatedProject(ProjectModel project)
        {
            // 300 one-second ticks match the 300-second window used in the constructor check.
            int duration = 300;
            bool isHighlighted = false;
            // The OR keeps going while highlighted, so the loop exits only on the priority colour.
            // 300 ticks is even, so a full run ends unhighlighted. If the project is acknowledged
            // on a highlighted tick, one extra pass restores the colour.
            while (duration > 0 | isHighlighted)
            {
                isHighlighted = FlipTileColor(isHighlighted, project);
                Thread.Sleep(1000);
                if (project.IsAcknowledged)
                {
                    duration = 0;
                }
                else
                {
                    duration--;
                }
            }
            return;
        }

        /// <summary>
        /// Alternates between yellow and the project's priority colour and returns the new state.
        /// UI writes go through BeginInvokeOnMainThread because this runs on the background task.
        /// </summary>
        bool FlipTileColor(bool isHighlighted, ProjectModel project)
        {
            if (isHighlighted)
            {
                Device.BeginInvokeOnMainThread(() => GridTemplate.BackgroundColor = Color.FromHex(project.PriorityColor));
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => GridTemplate.BackgroundColor = Color.Yellow);
            }
            return !isHighlighted;
        }
    }
}
