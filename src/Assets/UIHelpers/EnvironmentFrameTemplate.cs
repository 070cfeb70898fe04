/*
 * Builds a rounded, bordered card showing one user's environment and email. Its colors come from
 * the dark-mode, current and expired flags. The finished card is stored in FrameTemplate instead
 * of being set as this frame's own content.
 */
using QuataTix.Models;
using Xamarin.Forms;

namespace QuataTix.Assets.UIHelpers
{
    public class EnvironmentFrameTemplate : Frame
    {
        public Frame FrameTemplate { get; set; }

        public EnvironmentFrameTemplate(UserModel user, bool isCurrent, bool isExpired, bool useDarkColors)
        {

            Color backgroundColor = (Color)Application.Current.Resources["loginBgColor"];
            Color frameColor = Color.White;

            if (useDarkColors)
            {
                backgroundColor = (Color) Application.Current.Resources["loginBoxColor1"];
                frameColor = Color.FromHex("#4C4C4C");
            }

            if (isCurrent) frameColor = (Color)Application.Current.Resources["obrolorSecondaryColor"];
            // Expired is checked last, so an entry that is both current and expired gets the red
            // border.
            if (isExpired) frameColor = Color.FromHex("#F10000");

            // The outer frame's 2-unit padding and color form a border around the inner frame. Its
            // corner radius of 11 sits just outside the inner radius of 10.
            var selectedEnvFrame = new MR.Gestures.Frame()
            {
                Padding = 2,
                CornerRadius = 11,
                BackgroundColor = frameColor,
                HasShadow = false,

                Content = new Xamarin.Forms.Frame()
                {
                    Padding = 10,
                    CornerRadius = 10,
                    BackgroundColor = backgroundColor,
                    HasShadow = false,
                    Content = new EnvironmentGridTemplate(user, useDarkColors).GridTemplate
                }
            };

            this.FrameTemplate = selectedEnvFrame;

        }




    }
}
