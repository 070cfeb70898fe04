/*
 * Wraps an environment frame container in a one-row grid inside a stack layout. When editing is
 * enabled, it adds a red delete glyph beside the frame.
 */
using QuataTix.Models;
using Xamarin.Forms;
using Label = MR.Gestures.Label;
using StackLayout = Xamarin.Forms.StackLayout;

namespace QuataTix.Assets.UIHelpers
{
    class EnvironmentDeletableLayout
    {
        public StackLayout DeletableLayout { get; set; }
        public string Email { get; set; }
        public Label DeleteIcon { get; set; }
        public EnvironmentDeletableLayout(EnvironmentFrameTemplateContainer frameContainer, string email, bool editEnabled)
        {
            
            DeletableLayout = new StackLayout();

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The first column takes the remaining width; the second is fixed at 35 units for the
            // delete icon.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 35 });
            DeleteIcon = new Label
            {
                Text = "\ue807",
                Style = (Style)Application.Current.Resources["sideBarIconStyle"],
                TextColor = Color.Red,
                FontSize = 40,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = editEnabled
            };

            if (editEnabled)
            {
                // The grid overload takes left, right, top and bottom bounds, so the frame sits in
                // column 0 and the icon in column 1.
                grid.Children.Add(frameContainer, 0, 1, 0, 1);
                grid.Children.Add(DeleteIcon, 1, 2, 0, 1);
            }
            else
            {
                // Without the icon, the frame spans both columns (left 0, right 2), so it fills
                // the whole row.
                grid.Children.Add(frameContainer, 0, 2, 0, 1);
            }

            DeletableLayout.Children.Add(grid);
        }
    }
}
