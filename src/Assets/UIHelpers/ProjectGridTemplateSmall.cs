/*
 * Builds a compact one-row project tile with three cells: title, completion and priority id. The
 * background comes from the project's priority colour and the text from its priority text colour,
 * both as hex strings. The constructor applies the same recent-change test as the larger project
 * tile: modified within 300 seconds and after acknowledgedOn. If it passes, a long-running task
 * toggles the background between yellow and the priority colour each second until the project is
 * acknowledged or 300 ticks pass.
 */
using System;
using QuataTix.Models;
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;

namespace QuataTix.Assets.UIHelpers
{
    class ProjectGridTemplateSmall
    {
        public Grid GridTemplate { get; set; } = null;
        public ProjectModel Project { get; set; }

        public ProjectGridTemplateSmall(ProjectModel project, DateTime acknowledgedOn)
        {
            GridTemplate = new Grid();

            // The star column takes the title. The fixed 60 and 20 columns hold completion and
            // priority, both bottom-aligned.
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition());
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition() { Width = 60 });
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition() { Width = 20 });

            GridTemplate.BackgroundColor = Color.FromHex(project.PriorityColor);
            GridTemplate.Padding = 10;
            Project = project;
            Color textColor = Color.FromHex(project.PriorityTextColor);

            // TailTruncation keeps long titles to the star column so they do not push into the
            // fixed columns.
            var titleLabel = new Label { Text = project.ProjectTitle, LineBreakMode = LineBreakMode.TailTruncation };
            titleLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            titleLabel.TextColor = textColor;
            GridTemplate.Children.Add(titleLabel, 0, 1, 0, 1);

            Label percentLabel = new Label { Text = project.CompletionString, FontSize = 17, VerticalTextAlignment = TextAlignment.End };
            percentLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            percentLabel.TextColor = textColor;
            GridTemplate.Children.Add(percentLabel, 1, 2, 0, 1);

            Label priorityLabel = new Label { Text = project.PriorityIdString, FontSize = 17, VerticalTextAlignment = TextAlignment.End };
            priorityLabel.Style = (Style)Application.Current.Resources["tileTitle"];
            priorityLabel.TextColor = textColor;
            GridTemplate.Children.Add(priorityLabel, 2, 3, 0, 1);

            if ((DateTime.Now - project.Modified).TotalSeconds < 300 && acknowledgedOn < project.Modified)
            {
                Task.Factory.StartNew(() => {
                    TriggerUpdatedProject(project);
                }, TaskCreationOptions.LongRunning);
            }
        }

        void TriggerUpdatedProject(ProjectModel project)
        {
            int duration = 300;
            bool isHighlighted = false;
            // Ends only on the priority colour, because OR keeps the loop running while
            // highlighted. An even 300 ticks, or one extra pass after acknowledgement, restores
            // it.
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
        /// Posts each colour change to the main thread and returns the toggled state for the next
        /// tick.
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
