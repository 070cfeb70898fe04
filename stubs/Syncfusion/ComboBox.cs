// Stand-in for Syncfusion.XForms.ComboBox: a combo box over a data source; choosing an item raises SelectionChanged.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public enum ComboBoxMode { Suggest, Append, SuggestAppend }
    public enum SuggestionBoxPlacement { Top, Bottom }
    public enum OccurrenceMode { None, FirstOccurrence, MultipleOccurrence }

    public class SelectionChangedEventArgs : EventArgs
    {
        public object Value { get; set; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedItemChanged(n));

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public IEnumerable ComboBoxSource { get => DataSource; set => DataSource = value; }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string DisplayMemberPath { get => Get<string>(); set => Set(value); }
        public string Watermark { get => Get<string>(); set => Set(value); }
        public string NoResultsFoundText { get => Get<string>(); set => Set(value); }
        public bool AllowFiltering { get => Get(false); set => Set(value); }
        public bool IsEditableMode { get => Get(false); set => Set(value); }
        public ComboBoxMode ComboBoxMode { get => Get(ComboBoxMode.Suggest); set => Set(value); }
        public bool ShowSuggestionsOnFocus { get => Get(false); set => Set(value); }
        public bool ShowBorder { get => Get(true); set => Set(value); }
        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
        public bool EnableAutoSize { get => Get(false); set => Set(value); }
        public double MaximumDropDownHeight { get => Get(400d); set => Set(value); }
        public SuggestionBoxPlacement SuggestionBoxPlacement { get => Get(SuggestionBoxPlacement.Bottom); set => Set(value); }
        public OccurrenceMode TextHighlightMode { get => Get(OccurrenceMode.None); set => Set(value); }
        public Color IndicatorTextColor { get => Get(Color.Default); set => Set(value); }

        // The selected item, or a value set alone (SelectedValue="0") that matches none of the items.
        public object SelectedValue
        {
            get { return Get<object>(); }
            set
            {
                Set(value);
                // Items are matched with Equals against the value itself, because this stub has no
                // SelectedValuePath as Syncfusion's combo box does. If no item matches,
                // SelectedItem keeps its old value.
                var match = DataSource?.Cast<object>().FirstOrDefault(item => Equals(item, value));
                if (match != null)
                    SelectedItem = match;
            }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        // The text shown for an item.
        public string DisplayText(object item)
        {
            if (item == null || string.IsNullOrEmpty(DisplayMemberPath))
                return item?.ToString();
            return item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
        }

        public void Clear()
        {
            SelectedItem = null;
        }

        void OnSelectedItemChanged(object item)
        {
            Set(item, nameof(SelectedValue));
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Value = item });
        }
    }
}
