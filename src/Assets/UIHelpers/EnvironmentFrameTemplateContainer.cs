/*
 * Gesture-enabled stack layout that carries the UserModel it was built for, readable and
 * replaceable through User.
 */
using QuataTix.Models;
using Xamarin.Forms;

using StackLayout = MR.Gestures.StackLayout;

namespace QuataTix.Assets.UIHelpers
{
    public class EnvironmentFrameTemplateContainer : StackLayout
    {
        public EnvironmentFrameTemplateContainer(UserModel user)
        {
            this.User = user;
        }
        public UserModel User { get; set; }
    }
}
