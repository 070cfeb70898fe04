/*
 * Builds a one-row notification tile from a NotificationModel: a narrow status bar, then a
 * horizontal strip with a shortened sender name, an optional category chip and the event text. The
 * constructor reads shared styles and colours from Application.Current.Resources. For
 * notifications created under a minute ago, it starts a background loop that flashes the tile
 * background about once per second until the notification is acknowledged or a minute passes. The
 * loop updates the tile through FlipTileColor, which posts each colour change to the main thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuataTix.Models;
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    public class NotificationGridTemplateSmall
    {
        /// <summary>
        /// The finished tile for callers to place. The flash loop later changes only its
        /// BackgroundColor, and only from the main thread.
        /// </summary>
        public Grid GridTemplate { get; set; }
        public ResourceDictionary Resources { get; set; }

        public NotificationGridTemplateSmall(NotificationModel notification)
        {
            // The keys "notificationsTileColor" and "tileTitle" must exist in the application
            // resources, because the constructor and FlipTileColor cast them directly.
            Resources = Application.Current.Resources;
            GridTemplate = new Grid
            {
                Padding = new Thickness(0, 0, 10, 0),
                BackgroundColor = (Color)Resources["notificationsTileColor"]
            };
            GridTemplate.RowDefinitions.Add( new RowDefinition());

            // Column 0 is a fixed 25-unit status bar. Columns 1 and 2 share the remaining width
            // and are spanned together by the text strip.
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition() { Width = 25 });
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition());
            GridTemplate.ColumnDefinitions.Add(new ColumnDefinition());

            Color statusIndicatorColor;
            FontAttributes fontAttributes;
            // An unacknowledged notification gets the darker indicator and bold text. This is read
            // once here, so acknowledging later does not restyle the labels.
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
            GridTemplate.Children.Add(bgControl, 0, 1, 0, 1);

            var stackLayout = new StackLayout() { HeightRequest = 20, Orientation = StackOrientation.Horizontal };
            GridTemplate.Children.Add(stackLayout, 1, 3, 0, 1);

            var senderName = "";

            // SentBy must be non-null. A multi-word name becomes first word plus last initial, so
            // "Alpha Beta Gamma" gives "Alpha G.". Trimming first guarantees the first and last
            // split pieces are non-empty, so indexing [0] on each is in range even with doubled
            // inner spaces.
            if (notification.SentBy.Trim().Contains(" "))
			{
                var senderNameArray = notification.SentBy.Trim().Split(' ');
                senderName = senderNameArray[0];
                senderName += " ";
                senderName += senderNameArray[senderNameArray.Length - 1].ToCharArray()[0].ToString();
                senderName += ".";
            }
            else
			{
                senderName = notification.SentBy.Trim();
			}

            var sendByLabel = new Label
            {
                Text = senderName + ": ",
                FontAttributes = fontAttributes,
                Style = (Style)Resources["tileTitle"],
                HeightRequest = 20,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 7, 0, 0),
                MinimumWidthRequest = 70
            };
            stackLayout.Children.Add(sendByLabel);

            var chip = new Syncfusion.XForms.Buttons.SfChip()
            {
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, -3, 0, 0),
                Margin = new Thickness(0,0,0,8),
                TextColor = Color.White
            };

            var showChip = false;
            // The first match wins, checked in this order with case-sensitive Contains. A name
            // containing both "Project" and "Quote" gets the Project chip. A name with no keyword
            // gets no chip and keeps its full text.
            if (notification.EventName.Contains("Time Sheet"))
            {
                chip.Text = "Time Sheet";
                chip.BackgroundColor = Color.Green;
                showChip = true;
            }
            else if (notification.EventName.Contains("Project"))
            {
                chip.Text = "Project";
                chip.BackgroundColor = Color.Red;
                showChip = true;
            }
            else if (notification.EventName.Contains("Quote"))
            {
                chip.Text = "Quote";
                chip.BackgroundColor = Color.Blue;
                showChip = true;
            }
            else if (notification.EventName.Contains("Expenses"))
            {
                chip.Text = "Expenses";
                chip.BackgroundColor = Color.Purple;
                showChip = true;
            }

            var eventName = "";
            if (showChip)
			{
                stackLayout.Children.Add(chip);
                // All keyword prefixes are stripped whichever chip matched. "New Project Created"
                // becomes "Project Created", then "Created".
                eventName = notification.EventName.Replace("New ", "");
                eventName = eventName.Replace("Project ", "");
                eventName = eventName.Replace("Time Sheet ", "");
                eventName = eventName.Replace("Quote ", "");
                eventName = eventName.Replace("Expenses ", "");
            } else
			{
                eventName = notification.EventName;
			}

            var notificationsLabel = new Label
            {
                Text = eventName,
                FontAttributes = fontAttributes,
                Style = (Style)Resources["tileTitle"],
                HeightRequest = 20,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 7, 0, 0)
            };
            stackLayout.Children.Add(notificationsLabel);

            // The age is measured against local DateTime.Now. Under 60 seconds starts the flash on
            // a thread-pool thread, so the constructor returns at once.
            var timeSinceCreated = DateTime.Now - notification.CreatedAt;
            if (timeSinceCreated.TotalSeconds < 60)
			{
                Task.Run(async () => { TriggerNewNotification(notification); });
			}
        }

        void TriggerNewNotification(NotificationModel notification)
        {
            // Counts one-second ticks, so the flashing lasts at most about 60 seconds.
            int duration = 60; // 60seconds
            bool isHighlighted = false;
            // The non-short-circuit OR keeps looping while highlighted, even after duration
            // reaches zero, so the tile always ends on its normal colour. After 60 ticks the state
            // is back to unhighlighted. If the notification is acknowledged on a highlighted tick,
            // one extra iteration restores the colour.
            while (duration > 0 | isHighlighted)
            {
                isHighlighted = FlipTileColor(isHighlighted);
                Thread.Sleep(1000);
                // IsAcknowledged is re-read on each tick, so setting it on the same model instance
                // stops the flashing within about a second.
                if (notification.IsAcknowledged)
                {
                    duration = 0;
                } else
				{
                    duration--;
				}
            }
            return;
        }

        /// <summary>
        /// Swaps between the normal tile colour and the highlight colour and returns the new state.
        /// The change is posted with BeginInvokeOnMainThread because the caller runs off the UI
        /// thread.
        /// </summary>
        bool FlipTileColor(bool isHighlighted)
		{
            if (isHighlighted)
            {
                Device.BeginInvokeOnMainThread(() => GridTemplate.BackgroundColor = (Color)Resources["notificationsTileColor"]);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => GridTemplate.BackgroundColor = Color.FromHex("#b0a2d2"));
            }
            return !isHighlighted;
        }
    }
}
