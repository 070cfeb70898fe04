// Stand-in for Xamarin.Forms: the element tree (parents, inherited BindingContext), visual elements, styles,
// triggers and animations (which finish at once with their end values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class Element : BindableObject
    {
        Element parent;

        public string StyleId { get; set; }
        public string ClassId { get; set; }
        public string AutomationId { get; set; }

        public Element Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                if (!HasOwnBindingContext)
                    SetInheritedBindingContext(value?.BindingContext);
                OnParentSet();
            }
        }

        protected virtual void OnParentSet()
        {
        }

        // The children in the element tree, in order (what the host walks and shows).
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in LogicalChildren)
                if (child != null && !child.HasOwnBindingContext)
                    child.SetInheritedBindingContext(BindingContext);
        }

        protected internal void Adopt(Element child)
        {
            if (child != null)
                child.Parent = this;
        }

        protected internal void Release(Element child)
        {
            if (child != null && child.Parent == this)
                child.Parent = null;
        }
    }

    // Children of layouts, pages and spans: adding sets the parent, removing clears it.
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element owner;

        public ElementCollection(Element owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            item.Parent?.DetachChild(item);
            base.InsertItem(index, item);
            owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            owner.Release(item);
        }

        protected override void SetItem(int index, T item)
        {
            owner.Release(this[index]);
            base.SetItem(index, item);
            owner.Adopt(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
                owner.Release(item);
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            LayoutPass.ChildrenChanged(owner);
        }
    }

    static class ElementExtensions
    {
        // A view moved to another layout leaves the old one, as in Xamarin.Forms.
        internal static void DetachChild(this Element parent, Element child)
        {
            if (parent is Layout layout)
                layout.RemoveChild(child);
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);

        Style style;
        ResourceDictionary resources;

        public VisualElement()
        {
            var triggers = new ObservableCollection<TriggerBase>();
            triggers.CollectionChanged += (s, e) =>
            {
                // Only added triggers are handled: a removed trigger stays attached and keeps
                // setting values here, unlike Xamarin.Forms, which detaches a trigger when it
                // leaves the collection.
                if (e.NewItems != null)
                    foreach (TriggerBase trigger in e.NewItems)
                        trigger.Attach(this);
            };
            Triggers = triggers;
        }

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => Get(-1d); set => Set(value); }
        public double MinimumHeightRequest { get => Get(-1d); set => Set(value); }
        public double TranslationX { get => Get(0d); set => Set(value); }
        public double TranslationY { get => Get(0d); set => Set(value); }
        public double Rotation { get => Get(0d); set => Set(value); }
        public double Scale { get => Get(1d); set => Set(value); }
        public bool InputTransparent { get => Get(false); set => Set(value); }
        public IList<string> StyleClass { get => Get<IList<string>>(); set => Set(value); }
        public IList<TriggerBase> Triggers { get; }

        public Rectangle Bounds { get => Get(new Rectangle(0, 0, -1, -1)); private set => Set(value); }
        public double X => Bounds.X;
        public double Y => Bounds.Y;
        public double Width => Bounds.Width;
        public double Height => Bounds.Height;

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        public Style Style
        {
            get { return style; }
            set
            {
                style = value;
                // The setters overwrite values already set directly on the element, unlike
                // Xamarin.Forms, where a local value wins over a style's. Replacing or clearing
                // Style here leaves the old style's values in place, while Xamarin.Forms unapplies
                // them.
                value?.ApplyTo(this);
            }
        }

        public event EventHandler SizeChanged;

        // The host lays pages out; each element then lays out its children (the plain pass in Layouts.cs).
        public void Layout(Rectangle bounds)
        {
            var changed = bounds.Width != Width || bounds.Height != Height;
            Bounds = bounds;
            LayoutPass.Depth++;
            try
            {
                if (changed)
                {
                    OnSizeAllocated(bounds.Width, bounds.Height);
                    SizeChanged?.Invoke(this, EventArgs.Empty);
                }
                LayoutChildren(bounds.Width, bounds.Height);
            }
            finally
            {
                LayoutPass.Depth--;
            }
        }

        internal virtual void LayoutChildren(double width, double height) => LayoutPass.Fill(this, width, height);

        internal virtual double MeasureHeight(double width) => LayoutPass.NominalHeight;

        internal double HeightFor(double width) => HeightRequest >= 0 ? HeightRequest : MeasureHeight(width);

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }

        /// <summary>
        /// Always reports true and changes nothing here, and Unfocus does nothing, unlike
        /// Xamarin.Forms, which asks the platform for focus, updates IsFocused and returns whether
        /// focus was gained.
        /// </summary>
        public bool Focus()
        {
            return true;
        }

        public void Unfocus()
        {
        }
    }

    public class View : VisualElement
    {
        public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
        public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        // Sets the style's values on the element (the base style's first).
        internal void ApplyTo(BindableObject target)
        {
            BasedOn?.ApplyTo(target);
            foreach (var setter in Setters)
                target.SetValue(setter.Property, setter.Value);
        }
    }

    [ContentProperty("Value")]
    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public abstract class TriggerBase : BindableObject
    {
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal abstract void Attach(VisualElement element);
    }

    // Applies its setters while its binding's value equals Value, and puts the earlier values back after.
    [ContentProperty("Setters")]
    public sealed class DataTrigger : TriggerBase
    {
        sealed class Probe : BindableObject
        {
            public object Value { get => Get<object>(); set => Set(value); }
        }

        public DataTrigger(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; }
        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void Attach(VisualElement element)
        {
            var probe = new Probe();
            var saved = new Dictionary<BindableProperty, object>();
            bool active = false;
            probe.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Probe.Value))
                    return;
                bool match = Equals(probe.Value, Value);
                if (match == active)
                    return;
                active = match;
                foreach (var setter in Setters)
                {
                    if (match)
                    {
                        saved[setter.Property] = element.GetValue(setter.Property);
                        element.SetValue(setter.Property, setter.Value);
                    }
                    else
                    {
                        element.SetValue(setter.Property, saved[setter.Property]);
                    }
                }
            };
            probe.BindingContext = element.BindingContext;
            element.BindingContextChanged += (s, e) => probe.BindingContext = element.BindingContext;
            probe.SetBinding("Value", (Binding)Binding);
        }
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<StyleSheets.StyleSheet> styleSheets = new List<StyleSheets.StyleSheet>();

        public object this[string key]
        {
            get
            {
                if (values.TryGetValue(key, out var value))
                    return value;
                throw new KeyNotFoundException("The resource '" + key + "' is not present in the dictionary.");
            }
            set { values[key] = value; }
        }

        public int Count => values.Count;

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        public void Add(Style implicitStyle)
        {
            values[implicitStyle.TargetType.FullName] = implicitStyle;
        }

        public void Add(StyleSheets.StyleSheet styleSheet)
        {
            styleSheets.Add(styleSheet);
        }

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public bool TryGetValue(string key, out object value) => values.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class VisualStateManager
    {
        static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.Create("VisualStateGroups", typeof(IList<VisualStateGroup>), typeof(VisualElement));

        /// <summary>
        /// Groups added here are only stored, and their states' setters are never applied, whereas
        /// Xamarin.Forms applies them when the element moves into a state.
        /// </summary>
        public static IList<VisualStateGroup> GetVisualStateGroups(VisualElement visualElement)
        {
            var groups = (IList<VisualStateGroup>)visualElement.GetValue(VisualStateGroupsProperty);
            if (groups == null)
                visualElement.SetValue(VisualStateGroupsProperty, groups = new List<VisualStateGroup>());
            return groups;
        }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup
    {
        public string Name { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
    }

    [ContentProperty("Setters")]
    public sealed class VisualState
    {
        public string Name { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    // Animations finish at once with their end values.
    public static class ViewExtensions
    {
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Task.FromResult(true);
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Task.FromResult(true);
        }

        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
        {
            view.Rotation = rotation;
            return Task.FromResult(true);
        }

        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
        {
            view.Scale = scale;
            return Task.FromResult(true);
        }
    }
}

namespace Xamarin.Forms.StyleSheets
{
    public sealed class StyleSheet
    {
        StyleSheet(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>
        /// Only keeps the raw text, unlike Xamarin.Forms, which parses the CSS into rules. A sheet
        /// added to a ResourceDictionary in this stub is stored but never applied to any element.
        /// </summary>
        public static StyleSheet FromReader(System.IO.TextReader reader)
        {
            return new StyleSheet(reader.ReadToEnd());
        }
    }
}
