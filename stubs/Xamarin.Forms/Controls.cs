// Stand-in for Xamarin.Forms controls: they hold their values and raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));

        FormattedString formattedText;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get(TextAlignment.Start); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get(TextAlignment.Start); set => Set(value); }
        public LineBreakMode LineBreakMode { get => Get(LineBreakMode.WordWrap); set => Set(value); }
        public int MaxLines { get => Get(-1); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public TextType TextType { get => Get(TextType.Text); set => Set(value); }

        public FormattedString FormattedText
        {
            get { return formattedText; }
            set
            {
                if (formattedText != null)
                    formattedText.Parent = null;
                formattedText = value;
                if (value != null)
                    value.Parent = this;
                OnPropertyChanged();
            }
        }

        public override IEnumerable<Element> LogicalChildren => formattedText == null ? Enumerable.Empty<Element>() : new Element[] { formattedText };
    }

    public class Span : Element
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public Color BackgroundColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        public FormattedString()
        {
            Spans = new ElementCollection<Span>(this);
        }

        public IList<Span> Spans { get; }

        public override IEnumerable<Element> LogicalChildren => Spans;

        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    public class Button : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public int CornerRadius { get => Get(-1); set => Set(value); }
        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
        public double BorderWidth { get => Get(-1d); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public ImageSource ImageSource { get => Get<ImageSource>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }

        public event EventHandler Clicked;

        // What the platform calls when the button is tapped.
        public void SendClicked()
        {
            if (!IsEnabled)
                return;
            // Command.Execute always gets null here because this stub has no CommandParameter,
            // whereas Xamarin.Forms passes the button's CommandParameter.
            Command?.Execute(null);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Keyboard Keyboard { get => Get(Keyboard.Default); set => Set(value); }
        public bool IsReadOnly { get => Get(false); set => Set(value); }
        public string Placeholder { get => Get<string>(); set => Set(value); }
        public Color PlaceholderColor { get => Get(Color.Default); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
        public int MaxLength { get => Get(int.MaxValue); set => Set(value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public bool IsPassword { get => Get(false); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get(TextAlignment.Start); set => Set(value); }

        public event EventHandler Completed;

        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Editor : InputView
    {
    }

    public class DatePicker : View
    {
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), DateTime.Today, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)));

        /// <summary>
        /// Date is not clamped between MinimumDate and MaximumDate here, unlike Xamarin.Forms,
        /// which coerces Date into that range.
        /// </summary>
        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public string Format { get => Get("d"); set => Set(value); }
        public DateTime MinimumDate { get => Get(new DateTime(1900, 1, 1)); set => Set(value); }
        public DateTime MaximumDate { get => Get(new DateTime(2100, 12, 31)); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }

        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public class TimePicker : View
    {
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(TimePicker), TimeSpan.Zero, BindingMode.TwoWay);

        public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
        public string Format { get => Get("t"); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
    }

    public class Slider : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Slider), 0d, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Slider)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)));

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, Math.Max(Minimum, Math.Min(Maximum, value))); }
        /// <summary>
        /// Changing Minimum or Maximum does not re-clamp Value here, unlike Xamarin.Forms, which
        /// coerces Value into the new range.
        /// </summary>
        public double Minimum { get => Get(0d); set => Set(value); }
        public double Maximum { get => Get(1d); set => Set(value); }
        public Color MinimumTrackColor { get => Get(Color.Default); set => Set(value); }
        public Color MaximumTrackColor { get => Get(Color.Default); set => Set(value); }
        public Color ThumbColor { get => Get(Color.Default); set => Set(value); }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get => Get(false); set => Set(value); }
        public Color Color { get => Get(Color.Default); set => Set(value); }
    }

    public class BoxView : View
    {
        public Color Color { get => Get(Color.Default); set => Set(value); }
        public double CornerRadius { get => Get(0d); set => Set(value); }
    }

    public class Image : View
    {
        public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
        public Aspect Aspect { get => Get(Aspect.AspectFit); set => Set(value); }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = token => Task.FromResult(stream()) };

        /// <summary>
        /// Gives a FileImageSource holding the prefixed resource name and loads nothing, unlike
        /// Xamarin.Forms, which returns a StreamImageSource that reads the embedded resource from
        /// the calling assembly.
        /// </summary>
        public static ImageSource FromResource(string resource)
        {
            return new FileImageSource { File = "resource:" + resource };
        }

        public static implicit operator ImageSource(string source) => FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public bool CachingEnabled { get; set; } = true;
        public override string ToString() => Uri?.ToString();
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }
        public override string ToString() => "stream";
    }

    public class DataTemplate
    {
        readonly Func<object> loadTemplate;

        public DataTemplate()
        {
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            this.loadTemplate = loadTemplate;
        }

        public DataTemplate(Type type) : this(() => Activator.CreateInstance(type))
        {
        }

        /// <summary>
        /// Without a load function this gives null, unlike Xamarin.Forms, which throws
        /// InvalidOperationException.
        /// </summary>
        public object CreateContent() => loadTemplate?.Invoke();
    }
}
