/*
 * Builds a notification tile as a Grid, exposed as GridTemplate, with a status strip 25 wide in
 * column 0 across all three rows and the text in column 1. IsAcknowledged sets the strip colour
 * and decides whether the event name and the sender are bold; unacknowledged notifications get
 * bold text. Row 0 holds the event name and a right-aligned timestamp in the same cell. Row 1
 * holds the sender inside a horizontal StackLayout, and row 2 holds the subject.
 */
using QuataTix.Models;
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    public class NotificationGridTemplate
    {
        public Grid GridTemplate { get; set; }
        public ResourceDictionary Resources { get; set; }

        public NotificationGridTemplate(NotificationModel notification)
        {
            Resources = Application.Current.Resources;
            // Thickness(0, 0, 10, 0) pads only the right side, so the status strip reaches the
            // tile's left edge.
            GridTemplate = new Grid
            {
                Padding = new Thickness(0, 0, 10, 0),
                BackgroundColor = (Color)Resources["notificationsTileColor"]
            };
            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 25 });
            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 20 });
            GridTemplate.RowDefinitions.Add(new RowDefinition { Height = 20 });

            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition() { Width = 25 });
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition());

            Color statusIndicatorColor;
            FontAttributes fontAttributes;
            if (notification.IsAcknowledged)
            {
                statusIndicatorColor = Color.FromHex("#b0a2d2");
                fontAttributes = FontAttributes.None;
            }
            else
            {
                statusIndicatorColor = Color.FromHex("#513E81");
                fontAttributes = FontAttributes.Bold;
            }

            var bgControl = new BoxView() { BackgroundColor = statusIndicatorColor };
            // The span 0, 1, 0, 3 places the strip in column 0 over rows 0 to 2, which runs the
            // full height of the tile.
            GridTemplate.Children.Add(bgControl, 0, 1, 0, 3);

            var eventNameLabel = new Label
            {
                Text = notification.EventName,
                Style = (Style)Resources["tileTitle"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 5, 0, 0)
            };
            eventNameLabel.FontAttributes = fontAttributes;
            GridTemplate.Children.Add(eventNameLabel, 1, 2, 0, 1);

            // The event name and this date share cell (1, 0) and both fill its width. The name is
            // cut to one line, but a long name can still lie underneath the right-aligned date.
            var dateLabel = new Label
            {
                Text = notification.CreatedAt.ToString("MMM dd, yyyy h:mm tt").ToUpper(),
                Style = (Style)Resources["tileSubtitle"],
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 5, 0, 0)
            };
            GridTemplate.Children.Add(dateLabel, 1, 2, 0, 1);

            // Only the sender is placed in this StackLayout; the subject goes directly into row 2
            // of the grid.
            var stackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
            GridTemplate.Children.Add(stackLayout, 1, 2, 1, 2);

            var sentByLabel = new Label
            {
                Text = notification.SentBy,
                Style = (Style)Resources["tileSubtitle"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            sentByLabel.FontAttributes = fontAttributes;
            stackLayout.Children.Add(sentByLabel);

            // The subject does not get fontAttributes, so it stays regular whether or not the
            // notification is acknowledged.
            var subjectLabel = new Label
            {
                Text = notification.Subject,
                Style = (Style)Resources["tileSubtitle"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            GridTemplate.Children.Add(subjectLabel, 1, 2, 2, 3);
        }
    }
}
