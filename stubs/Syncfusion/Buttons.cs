// Stand-in for Syncfusion.XForms.Buttons: button, check box, radio button and group, switch, chip.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum Alignment { Left, Top, Right, Bottom }
    public enum VisualType { Default, Cupertino, Material, Fluent }

    public class SfButton : ContentView
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
        public double BorderWidth { get => Get(0d); set => Set(value); }
        public Thickness CornerRadius { get => Get<Thickness>(); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get(TextAlignment.Center); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get(TextAlignment.Center); set => Set(value); }
        public ImageSource ImageSource { get => Get<ImageSource>(); set => Set(value); }
        public Alignment ImageAlignment { get => Get(Alignment.Left); set => Set(value); }
        public double ImageWidth { get => Get(-1d); set => Set(value); }
        public bool ShowIcon { get => Get(false); set => Set(value); }
        public bool HasShadow { get => Get(false); set => Set(value); }

        public event EventHandler<EventArgs> Clicked;

        // What the platform calls when the button is tapped.
        public void SendClicked()
        {
            if (IsEnabled)
                Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public bool? IsChecked { get; set; }
    }

    public class SfCheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfCheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfCheckBox)b).StateChanged?.Invoke(b, new StateChangedEventArgs { IsChecked = (bool?)n }));

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public string Text { get => Get<string>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public Color CheckedColor { get => Get(Color.Default); set => Set(value); }

        public event EventHandler<StateChangedEventArgs> StateChanged;
    }

    public class SfRadioButton : SfCheckBox
    {
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsChecked) && IsChecked == true && Parent is SfRadioGroup group)
                foreach (var other in group.Children)
                    if (other != this && other is SfRadioButton radio)
                        radio.IsChecked = false;
        }
    }

    /// <summary>
    /// This stub adds nothing to StackLayout, unlike Syncfusion's SfRadioGroup, which raises
    /// CheckedChanged. Here SfRadioButton unchecks the other radio buttons itself, and it reaches
    /// only those directly in Children.
    /// </summary>
    public class SfRadioGroup : StackLayout
    {
    }

    public class SwitchStateChangedEventArgs : EventArgs
    {
        public bool? NewValue { get; set; }
    }

    public class OnState { }
    public class OffState { }

    public class CupertinoSwitchSettings<T>
    {
        public Color ThumbBorderColor { get; set; }
        public Color TrackColor { get; set; }
        public Color TrackBorderColor { get; set; }
        public double TrackBorderWidth { get; set; }
    }

    public class SfSwitch : View
    {
        public static readonly BindableProperty IsOnProperty = BindableProperty.Create(nameof(IsOn), typeof(bool?), typeof(SfSwitch), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfSwitch)b).StateChanged?.Invoke(b, new SwitchStateChangedEventArgs { NewValue = (bool?)n }));

        public bool? IsOn { get => (bool?)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
        public VisualType VisualType { get => Get(VisualType.Default); set => Set(value); }
        public object SwitchSettings { get => Get<object>(); set => Set(value); }

        public event EventHandler<SwitchStateChangedEventArgs> StateChanged;
    }

    public class SfChip : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get(TextAlignment.Center); set => Set(value); }
    }
}
