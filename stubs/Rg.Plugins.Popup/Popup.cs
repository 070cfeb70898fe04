// Stand-in for Rg.Plugins.Popup: popup pages and the popup stack they are pushed on (shown by the host over the page).
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { None, Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation
    {
    }

    public class ScaleAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
        public Enums.MoveAnimationOptions PositionIn { get; set; }
        public Enums.MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public Animations.IPopupAnimation Animation { get; set; }
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool HasKeyboardOffset { get; set; } = true;
        public bool HasSystemPadding { get; set; } = true;

        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        // What the platform calls when the dim background around the popup is tapped.
        public async Task SendBackgroundClick()
        {
            if (OnBackgroundClicked())
                await Services.PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        sealed class Stack : IPopupNavigation
        {
            readonly List<PopupPage> pages = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => pages.AsReadOnly();

            /// <summary>
            /// animate is ignored and the returned task is already complete, whereas the library
            /// animates the popup in before the push finishes.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                pages.Add(page);
                page.Parent = Application.Current;
                var main = Application.Current?.MainPage;
                if (main != null)
                    page.Layout(main.Bounds);
                page.SendAppearing();
                return Task.FromResult(true);
            }

            /// <summary>
            /// This also ignores animate and removes the page at once, while the library animates
            /// the popup out.
            /// </summary>
            public Task PopAsync(bool animate = true)
            {
                return pages.Count == 0 ? Task.FromResult(true) : RemovePageAsync(pages[pages.Count - 1], animate);
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                if (pages.Remove(page))
                    page.SendDisappearing();
                return Task.FromResult(true);
            }
        }

        public static IPopupNavigation Instance { get; } = new Stack();

        public static Task PushAsync(PopupPage page, bool animate = true) => Instance.PushAsync(page, animate);

        public static Task PopAsync(bool animate = true) => Instance.PopAsync(animate);
    }
}
