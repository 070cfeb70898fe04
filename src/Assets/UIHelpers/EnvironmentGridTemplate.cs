/*
 * Builds a two-row, two-column grid for one environment entry: an icon spans both rows on the
 * left, the environment name plus a fixed suffix sits on top, and the user's email sits below. The
 * grid is exposed through GridTemplate, while the instance's own children stay empty. Both text
 * labels truncate at the tail.
 */
using System;
using QuataTix.Models;
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    public class EnvironmentGridTemplate : Grid
    {
        public Grid GridTemplate { get; set; }

        public EnvironmentGridTemplate(UserModel user, bool useDarkColors)
        {
            var envNameGrid = new Grid();


            // Row 0 is fixed at 23 units for the name, and row 1 takes the rest. Column 0 is 30
            // wide for the icon, and column 1 takes the remaining width.
            envNameGrid.RowDefinitions.Add(new RowDefinition() { Height = 23 });
            envNameGrid.RowDefinitions.Add(new RowDefinition());
            envNameGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 30 });
            envNameGrid.ColumnDefinitions.Add(new ColumnDefinition());

            this.GridTemplate = envNameGrid;

            var sideBarIcon = new Label
            {
                Text = "\uf1ad",
                Style = (Style)Application.Current.Resources["sideBarIconStyle"],
                VerticalOptions = LayoutOptions.Center
            };

            // The icon uses rows 0 to 2, so it spans both text lines.
            this.GridTemplate.Children.Add(sideBarIcon, 0, 1, 0, 2);

            Label userEnvironment = new Label
            {
                Text = user.Environment + ".workspace.example",
                FontSize = 18,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation

            };
            this.GridTemplate.Children.Add(userEnvironment, 1, 2, 0, 1);

            Label userAccount = new Label
            {
                Text = user.Email,
                FontSize = 14,
                TextColor = Color.FromHex("#D1D1D1"),
                LineBreakMode = LineBreakMode.TailTruncation
            };

            this.GridTemplate.Children.Add(userAccount, 1, 2, 1, 2);

            // Dark mode overrides the colors set above, giving all three labels the same #4C4C4C
            // color.
            if (useDarkColors)
            {
                sideBarIcon.TextColor = Color.FromHex("#4C4C4C");
                userEnvironment.TextColor = Color.FromHex("#4C4C4C");
                userAccount.TextColor = Color.FromHex("#4C4C4C");

            }
        }
    }
}
