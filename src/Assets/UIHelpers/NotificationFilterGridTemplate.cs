/*
 * Builds a Grid with a single cell, exposed as GridTemplate, holding one label with the filter
 * name in the tileTitle style and the primary resource colour. Thickness(0, 10, 0, 0) pads only
 * the top, by 10.
 */
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    public class NotificationFilterGridTemplate
    {
        public Grid GridTemplate { get; set; }

        public NotificationFilterGridTemplate(string filterName)
        {
            GridTemplate = new Grid
            {
                Padding = new Thickness(0, 10, 0, 0)
            };

            var filterLabel = new Label
            {
                Text = filterName,
                Style = (Style)Application.Current.Resources["tileTitle"],
                TextColor = (Color)Application.Current.Resources["obrolorPrimaryColor"]
            };
            GridTemplate.Children.Add(filterLabel, 0, 1, 0, 1);
        }
    }
}
