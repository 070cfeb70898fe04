// Stand-in for Syncfusion.XForms.PopupLayout: Show() builds the popup's content from its template and shows it over
// the page (the host lists the shown popups) until IsOpen is set back to false.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AutoSizeMode { None, Height, Width, Both }

    public class PopupStyle
    {
        public double CornerRadius { get; set; }
    }

    public class PopupView : ContentView
    {
        public AutoSizeMode AutoSizeMode { get; set; }
        public DataTemplate ContentTemplate { get; set; }
        public PopupStyle PopupStyle { get; } = new PopupStyle();
        public bool ShowFooter { get; set; } = true;
        public bool ShowHeader { get; set; } = true;
    }

    public class SfPopupLayout : ContentView
    {
        static readonly List<SfPopupLayout> shown = new List<SfPopupLayout>();

        public SfPopupLayout()
        {
            PopupView = new PopupView { Parent = this };
        }

        // The popups on screen, newest last.
        public static IReadOnlyList<SfPopupLayout> Shown => shown.AsReadOnly();

        public PopupView PopupView { get; }

        public bool IsOpen
        {
            get { return shown.Contains(this); }
            set
            {
                if (value == IsOpen)
                    return;
                if (value)
                {
                    PopupView.Content = (View)PopupView.ContentTemplate?.CreateContent();
                    shown.Add(this);
                }
                else
                {
                    shown.Remove(this);
                }
                OnPropertyChanged();
            }
        }

        public void Show(bool isFullScreen = false)
        {
            IsOpen = true;
        }
    }
}
