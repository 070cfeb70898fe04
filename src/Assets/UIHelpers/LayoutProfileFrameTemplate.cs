/*
 * Builds a rounded, shadowless Frame card for a layout profile, exposed as FrameTemplate, with a
 * bold white name label and, when isActive is true, an ACTIVE label. The active state shows in
 * that label and in the border colour. An inactive card's border takes the background colour, so
 * no separate border is seen.
 */
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    public class LayoutProfileFrameTemplate
    {
        public Frame FrameTemplate { get; set; }

        public LayoutProfileFrameTemplate(string layoutName, bool isActive)
        {
            Color backgroundColor = (Color)Application.Current.Resources["loginBgColor"];
            Color borderColor = backgroundColor;

            if (isActive) borderColor = (Color)Application.Current.Resources["obrolorSecondaryColor"];

            var stackLayout = new StackLayout();

            var layoutNameLabel = new Label
            {
                Text = layoutName,
                FontSize = 18,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            stackLayout.Children.Add(layoutNameLabel);

            if (isActive)
            {
                var activeLabel = new Label
                {
                    Text = "ACTIVE",
                    FontSize = 14,
                    TextColor = (Color)Application.Current.Resources["obrolorSecondaryColor"]
                };
                stackLayout.Children.Add(activeLabel);
            }

            // Thickness(10, 0) gives 10 on the left and right and 0 on the top and bottom, so
            // cards in a vertical list touch unless their container adds spacing.
            FrameTemplate = new Frame()
            {
                Padding = 15,
                Margin = new Thickness(10, 0),
                CornerRadius = 10,
                BackgroundColor = backgroundColor,
                BorderColor = borderColor,
                HasShadow = false,
                Content = stackLayout
            };
        }
    }
}
