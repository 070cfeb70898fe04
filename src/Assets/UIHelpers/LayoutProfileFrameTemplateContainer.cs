/*
 * A StackLayout holding a reference to its LayoutModel; the constructor only stores it and adds no
 * children.
 */
using MR.Gestures;
using QuataTix.Models;
namespace QuataTix.Assets.UIHelpers
{
    public class LayoutProfileFrameTemplateContainer : StackLayout
    {
        public LayoutModel Layout { get; set; }

        public LayoutProfileFrameTemplateContainer(LayoutModel layout)
        {
            Layout = layout;
        }
    }
}
