// Stand-in for the Syncfusion tab view, navigation drawer, calendar, step progress bar, rich text editor and image editor.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum TabDisplayMode { Text, Image, ImageWithText, NoHeader }
    public enum TabHeaderPosition { Top, Bottom }

    [ContentProperty("Content")]
    public class SfTabItem : Element
    {
        View content;

        public string Title { get => Get<string>(); set => Set(value); }

        public View Content
        {
            get { return content; }
            set { Release(content); content = value; Adopt(value); OnPropertyChanged(); }
        }

        public override IEnumerable<Element> LogicalChildren => content == null ? new Element[0] : new Element[] { content };
    }

    public class TabItemCollection : ObservableCollection<SfTabItem>
    {
    }

    [ContentProperty("Items")]
    public class SfTabView : View
    {
        TabItemCollection items;

        public SfTabView()
        {
            Items = new TabItemCollection();
        }

        // The tab items, each shown only while selected (the host shows the selected one).
        public TabItemCollection Items
        {
            get { return items; }
            set
            {
                if (items != null)
                {
                    items.CollectionChanged -= ItemsChanged;
                    foreach (var item in items)
                        Release(item);
                }
                items = value;
                items.CollectionChanged += ItemsChanged;
                foreach (var item in items)
                    Adopt(item);
                OnPropertyChanged();
            }
        }

        void ItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (SfTabItem item in e.OldItems)
                    Release(item);
            if (e.NewItems != null)
                foreach (SfTabItem item in e.NewItems)
                    Adopt(item);
        }

        public override IEnumerable<Element> LogicalChildren => items;

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay);
        public TabDisplayMode DisplayMode { get => Get(TabDisplayMode.Text); set => Set(value); }
        public TabHeaderPosition TabHeaderPosition { get => Get(TabHeaderPosition.Top); set => Set(value); }
        public int VisibleHeaderCount { get => Get(-1); set => Set(value); }
    }
}

namespace Syncfusion.SfNavigationDrawer.XForms
{
    public enum Position { Left, Right, Top, Bottom }

    // The drawer's content shows only while it is open (the host shows it then).
    public class SfNavigationDrawer : View
    {
        View contentView;
        View drawerContentView;

        public View ContentView
        {
            get { return contentView; }
            set { Release(contentView); contentView = value; Adopt(value); OnPropertyChanged(); }
        }

        public View DrawerContentView
        {
            get { return drawerContentView; }
            set { Release(drawerContentView); drawerContentView = value; Adopt(value); OnPropertyChanged(); }
        }

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                if (contentView != null)
                    yield return contentView;
                if (drawerContentView != null)
                    yield return drawerContentView;
            }
        }

        public bool IsOpen { get => Get(false); set => Set(value); }
        public Position Position { get => Get(Position.Left); set => Set(value); }
        public double DrawerWidth { get => Get(200d); set => Set(value); }

        /// <summary>
        /// This flips IsOpen at once, while the Syncfusion drawer slides open or closed with an
        /// animation.
        /// </summary>
        public void ToggleDrawer()
        {
            IsOpen = !IsOpen;
        }
    }
}

namespace Syncfusion.SfCalendar.XForms
{
    public enum SelectionMode { SingleSelection, MultiSelection, RangeSelection }

    public class SelectionRange
    {
        public SelectionRange()
        {
        }

        public SelectionRange(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
    }

    public class SfCalendar : View
    {
        public static readonly BindableProperty SelectedRangeProperty = BindableProperty.Create(nameof(SelectedRange), typeof(SelectionRange), typeof(SfCalendar), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfCalendar)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs()));

        public SelectionRange SelectedRange { get => (SelectionRange)GetValue(SelectedRangeProperty); set => SetValue(SelectedRangeProperty, value); }
        public SelectionMode SelectionMode { get => Get(SelectionMode.SingleSelection); set => Set(value); }
        public bool ShowNavigationButtons { get => Get(false); set => Set(value); }
        public int NumberOfWeeksInView { get => Get(6); set => Set(value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }
}

namespace Syncfusion.XForms.ProgressBar
{
    public enum StepStatus { NotStarted, InProgress, Reached }

    public class StepView : View
    {
        public string PrimaryText { get => Get<string>(); set => Set(value); }
        public StepStatus Status { get => Get(StepStatus.NotStarted); set => Set(value); }
    }

    public class StepTappedEventArgs : EventArgs
    {
        public StepView Item { get; set; }
    }

    public class SfStepProgressBar : Layout<StepView>
    {
        /// <summary>
        /// Nothing in this stub raises StepTapped; the Syncfusion control raises it when the user
        /// taps a step.
        /// </summary>
        public event EventHandler<StepTappedEventArgs> StepTapped;
    }
}

namespace Syncfusion.XForms.RichTextEditor
{
    // The plain text and its HTML follow each other, as the editor keeps them; Text also takes HTML, as the editor's does.
    public class SfRichTextEditor : View
    {
        public string Text
        {
            get { return Get<string>(); }
            set { Set(value); Set(value == null || value.StartsWith("<") ? value : "<p>" + System.Net.WebUtility.HtmlEncode(value) + "</p>", nameof(HtmlText)); }
        }

        public string HtmlText
        {
            get { return Get<string>(); }
            set { Set(value); Set(value == null ? null : System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(value, "<[^>]*>", "")), nameof(Text)); }
        }

        public string PlaceHolder { get => Get<string>(); set => Set(value); }
    }
}

namespace Syncfusion.SfImageEditor.XForms
{
    public enum PanningMode { SingleFinger, TwoFinger }

    public class ToolbarSettings
    {
        public bool IsVisible { get; set; } = true;
    }

    public class SfImageEditor : View
    {
        public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
        public bool EnableZooming { get => Get(true); set => Set(value); }
        public PanningMode PanningMode { get => Get(PanningMode.SingleFinger); set => Set(value); }
        public ToolbarSettings ToolbarSettings { get; set; } = new ToolbarSettings();
    }
}
