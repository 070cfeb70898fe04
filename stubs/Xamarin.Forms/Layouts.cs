// Stand-in for Xamarin.Forms layouts: they keep their children and the attached layout values, and place them in a
// plain layout pass (no text is measured: what is no layout is LayoutPass.NominalHeight tall unless it asks for a height).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public bool IsClippedToBounds { get => Get(false); set => Set(value); }

        internal virtual void RemoveChild(Element child)
        {
        }

        /// <summary>
        /// In this stub, RaiseChild and LowerChild reorder only a layout whose children are typed
        /// as View: RaiseChild moves the view to the end of Children and LowerChild to the front.
        /// Any other layout ignores the call, while Xamarin.Forms reorders the child in every
        /// Layout.
        /// </summary>
        public void RaiseChild(View view)
        {
            if (this is Layout<View> layout && layout.Children.Remove(view))
                layout.Children.Add(view);
        }

        public void LowerChild(View view)
        {
            if (this is Layout<View> layout && layout.Children.Remove(view))
                layout.Children.Insert(0, view);
        }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout()
        {
            Children = new ElementCollection<T>(this);
        }

        public IList<T> Children { get; }

        public override IEnumerable<Element> LogicalChildren => Children;

        internal override void RemoveChild(Element child)
        {
            Children.Remove((T)child);
        }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get => Get(StackOrientation.Vertical); set => Set(value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }

        // Visible children one after the other; in a column, those that expand share the height left.
        internal override void LayoutChildren(double width, double height)
        {
            var shown = Children.Where(c => c.IsVisible).ToList();
            double x = Padding.Left, y = Padding.Top, w = width - Padding.Left - Padding.Right, h = height - Padding.Top - Padding.Bottom;
            var spacing = Spacing * Math.Max(0, shown.Count - 1);
            if (Orientation == StackOrientation.Vertical)
            {
                var heights = shown.Select(c => c.HeightFor(w)).ToList();
                var expanding = shown.Count(c => c.VerticalOptions.Expands);
                var extra = expanding == 0 ? 0 : Math.Max(0, h - spacing - heights.Sum()) / expanding;
                for (int i = 0; i < shown.Count; i++)
                {
                    var size = heights[i] + (shown[i].VerticalOptions.Expands ? extra : 0);
                    shown[i].Layout(new Rectangle(x, y, w, size));
                    y += size + Spacing;
                }
            }
            else
            {
                foreach (var child in shown)
                {
                    // In a row, HorizontalOptions are never read here: each child without a
                    // WidthRequest gets an equal share whether or not it expands. Xamarin.Forms
                    // instead sizes such a child to its measured width and gives spare width only
                    // to children whose HorizontalOptions expand.
                    var size = child.WidthRequest >= 0 ? child.WidthRequest : Share(shown, w - spacing);
                    child.Layout(new Rectangle(x, y, size, h));
                    x += size + Spacing;
                }
            }
        }

        internal override double MeasureHeight(double width)
        {
            var shown = Children.Where(c => c.IsVisible).ToList();
            var w = width - Padding.Left - Padding.Right;
            var heights = Orientation == StackOrientation.Vertical
                ? shown.Select(c => c.HeightFor(w)).Sum() + Spacing * Math.Max(0, shown.Count - 1)
                : shown.Select(c => c.HeightFor(c.WidthRequest >= 0 ? c.WidthRequest : Share(shown, w - Spacing * Math.Max(0, shown.Count - 1)))).DefaultIfEmpty(0).Max();
            return Padding.Top + Padding.Bottom + heights;
        }

        // In a row, the children without a width request share what the others leave.
        static double Share(List<View> shown, double width)
        {
            var free = shown.Count(c => c.WidthRequest < 0);
            return free == 0 ? 0 : Math.Max(0, width - shown.Where(c => c.WidthRequest >= 0).Sum(c => c.WidthRequest)) / free;
        }
    }

    public sealed class RowDefinition : BindableObject
    {
        public GridLength Height { get => Get(GridLength.Star); set => Set(value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public GridLength Width { get => Get(GridLength.Star); set => Set(value); }
    }

    public sealed class RowDefinitionCollection : ObservableCollection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : ObservableCollection<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
        }

        sealed class GridChildren : IGridList<View>
        {
            readonly IList<View> inner;

            public GridChildren(IList<View> inner)
            {
                this.inner = inner;
            }

            /// <summary>
            /// Neither Add checks its arguments in this stub, and both store the values as given; a
            /// span of zero or less is later laid out as 1 by Span. Xamarin.Forms throws
            /// ArgumentOutOfRangeException for a negative left or top, and in the five-argument Add
            /// also when right is not above left or bottom is not above top.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                inner.Add(view);
            }

            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left);
                SetRow(view, top);
                SetColumnSpan(view, right - left);
                SetRowSpan(view, bottom - top);
                inner.Add(view);
            }

            public View this[int index] { get => inner[index]; set => inner[index] = value; }
            public int Count => inner.Count;
            public bool IsReadOnly => false;
            public void Add(View item) => inner.Add(item);
            public void Clear() => inner.Clear();
            public bool Contains(View item) => inner.Contains(item);
            public void CopyTo(View[] array, int arrayIndex) => inner.CopyTo(array, arrayIndex);
            public IEnumerator<View> GetEnumerator() => inner.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => inner.GetEnumerator();
            public int IndexOf(View item) => inner.IndexOf(item);
            public void Insert(int index, View item) => inner.Insert(index, item);
            public bool Remove(View item) => inner.Remove(item);
            public void RemoveAt(int index) => inner.RemoveAt(index);
        }

        public Grid()
        {
            Children = new GridChildren(base.Children);
        }

        public new IGridList<View> Children { get; }
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get => Get(6d); set => Set(value); }
        public double ColumnSpacing { get => Get(6d); set => Set(value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        internal override void LayoutChildren(double width, double height)
        {
            var widths = ColumnWidths(width);
            var heights = RowHeights(widths, height);
            foreach (var child in Children)
            {
                int column = Cell(GetColumn(child), widths.Length), row = Cell(GetRow(child), heights.Length);
                child.Layout(new Rectangle(Padding.Left + Offset(widths, column, ColumnSpacing), Padding.Top + Offset(heights, row, RowSpacing),
                    Span(widths, column, GetColumnSpan(child), ColumnSpacing), Span(heights, row, GetRowSpan(child), RowSpacing)));
            }
        }

        internal override double MeasureHeight(double width)
        {
            var heights = RowHeights(ColumnWidths(width), null);
            return Padding.Top + Padding.Bottom + heights.Sum() + RowSpacing * (heights.Length - 1);
        }

        // Absolute columns take their width; star (and auto: no text is measured) columns share the rest.
        double[] ColumnWidths(double width)
        {
            var lengths = ColumnDefinitions.Count == 0 ? new[] { GridLength.Star } : ColumnDefinitions.Select(d => d.Width).ToArray();
            var left = width - Padding.Left - Padding.Right - ColumnSpacing * (lengths.Length - 1) - lengths.Where(l => l.IsAbsolute).Sum(l => l.Value);
            var stars = lengths.Where(l => !l.IsAbsolute).Sum(l => l.IsStar ? l.Value : 1);
            return lengths.Select(l => l.IsAbsolute ? l.Value : Math.Max(0, left) * (l.IsStar ? l.Value : 1) / stars).ToArray();
        }

        // Absolute rows take their height, auto rows their tallest child; star rows share the height left, or are
        // as tall as their tallest child when the grid is measured.
        double[] RowHeights(double[] widths, double? height)
        {
            var lengths = RowDefinitions.Count == 0 ? new[] { GridLength.Star } : RowDefinitions.Select(d => d.Height).ToArray();
            var heights = new double[lengths.Length];
            for (int i = 0; i < lengths.Length; i++)
                heights[i] = lengths[i].IsAbsolute ? lengths[i].Value : lengths[i].IsAuto || height == null ? Tallest(i, widths, heights.Length) : 0;
            if (height != null)
            {
                var left = height.Value - Padding.Top - Padding.Bottom - RowSpacing * (lengths.Length - 1) - heights.Sum();
                var stars = lengths.Where(l => l.IsStar).Sum(l => l.Value);
                for (int i = 0; i < lengths.Length; i++)
                    if (lengths[i].IsStar)
                        heights[i] = Math.Max(0, left) * lengths[i].Value / stars;
            }
            return heights;
        }

        double Tallest(int row, double[] widths, int rows)
        {
            return Children.Where(c => c.IsVisible && GetRowSpan(c) == 1 && Cell(GetRow(c), rows) == row)
                .Select(c => c.HeightFor(Span(widths, Cell(GetColumn(c), widths.Length), GetColumnSpan(c), ColumnSpacing))).DefaultIfEmpty(0).Max();
        }

        static int Cell(int index, int count) => Math.Max(0, Math.Min(index, count - 1));
        static double Offset(double[] sizes, int index, double spacing) => sizes.Take(index).Sum() + spacing * index;
        static double Span(double[] sizes, int index, int span, double spacing) => sizes.Skip(index).Take(Math.Max(1, span)).Sum() + spacing * (Math.Min(Math.Max(1, span), sizes.Length - index) - 1);
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, -1, -1));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

        // Each child where its layout bounds put it: proportional values are shares of the layout's size, -1 sizes
        // are the layout's width and the child's height.
        internal override void LayoutChildren(double width, double height)
        {
            foreach (var child in Children)
            {
                var bounds = GetLayoutBounds(child);
                var flags = GetLayoutFlags(child);
                var w = flags.HasFlag(AbsoluteLayoutFlags.WidthProportional) ? bounds.Width * width : bounds.Width >= 0 ? bounds.Width : width;
                var h = flags.HasFlag(AbsoluteLayoutFlags.HeightProportional) ? bounds.Height * height : bounds.Height >= 0 ? bounds.Height : child.HeightFor(w);
                var x = flags.HasFlag(AbsoluteLayoutFlags.XProportional) ? (width - w) * bounds.X : bounds.X;
                var y = flags.HasFlag(AbsoluteLayoutFlags.YProportional) ? (height - h) * bounds.Y : bounds.Y;
                child.Layout(new Rectangle(x, y, w, h));
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => ((ContentView)b).Replace((Element)o, (Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };

        internal override void RemoveChild(Element child)
        {
            if (Content == child)
                Content = null;
        }

        void Replace(Element old, Element value)
        {
            Release(old);
            value?.Parent?.DetachChild(value);
            Adopt(value);
        }

        internal override void LayoutChildren(double width, double height)
        {
            Content?.Layout(new Rectangle(Padding.Left, Padding.Top, width - Padding.Left - Padding.Right, height - Padding.Top - Padding.Bottom));
        }

        internal override double MeasureHeight(double width)
        {
            return Content == null ? LayoutPass.NominalHeight : Padding.Top + Padding.Bottom + Content.HeightFor(width - Padding.Left - Padding.Right);
        }
    }

    /// <summary>
    /// No padding of its own is set here, so a Frame starts with whatever Padding Layout gives,
    /// unlike Xamarin.Forms, whose Frame defaults to a padding of 20.
    /// </summary>
    public class Frame : ContentView
    {
        public float CornerRadius { get => Get(-1f); set => Set(value); }
        public bool HasShadow { get => Get(true); set => Set(value); }
        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        View content;

        public View Content
        {
            get { return content; }
            set
            {
                Release(content);
                content = value;
                Adopt(value);
                OnPropertyChanged();
            }
        }

        public ScrollOrientation Orientation { get => Get(ScrollOrientation.Vertical); set => Set(value); }
        public double ScrollX { get => Get(0d); private set => Set(value); }
        public double ScrollY { get => Get(0d); private set => Set(value); }
        public Size ContentSize { get => Get<Size>(); private set => Set(value); }

        public event EventHandler<ScrolledEventArgs> Scrolled;

        public override IEnumerable<Element> LogicalChildren => content == null ? Enumerable.Empty<Element>() : new Element[] { content };

        internal override void RemoveChild(Element child)
        {
            if (content == child)
                Content = null;
        }

        // The content is as tall as it measures (its ContentSize); the scroll view is a window on it.
        internal override void LayoutChildren(double width, double height)
        {
            if (content == null)
                return;
            // Orientation is not read in this stub: the content is always exactly as wide as the
            // scroll view and only its height is measured. In Xamarin.Forms a horizontal scroll
            // view lets its content be wider than itself.
            ContentSize = new Size(width, content.HeightFor(width));
            content.Layout(new Rectangle(0, 0, ContentSize.Width, ContentSize.Height));
        }

        public Task ScrollToAsync(double x, double y, bool animated)
        {
            ScrollX = x;
            ScrollY = y;
            Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
            return Task.FromResult(true);
        }

        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
        {
            // Nothing is drawn, so the content never moves: the position stays where it is.
            return Task.FromResult(true);
        }
    }

    // The stand-in's layout pass, in place of measuring what is drawn.
    static class LayoutPass
    {
        internal const double NominalHeight = 20;
        internal static int Depth;

        // What is no layout (a page, a drawer, a tab view) gives each view it shows all of its area.
        internal static void Fill(Element element, double width, double height)
        {
            foreach (var child in element.LogicalChildren)
            {
                if (child is VisualElement visual)
                    visual.Layout(new Rectangle(0, 0, width, height));
                else if (child != null)
                    Fill(child, width, height);
            }
        }

        // When children come or go, the page is laid out again (unless a layout pass is running).
        internal static void ChildrenChanged(Element owner)
        {
            if (Depth > 0)
                return;
            for (var e = owner; e != null; e = e.Parent)
            {
                if (e is Page page)
                {
                    if (page.Width >= 0)
                        page.Layout(page.Bounds);
                    return;
                }
            }
        }
    }
}
