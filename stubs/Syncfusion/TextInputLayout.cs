// Stand-in for Syncfusion.XForms.TextInputLayout: a frame around an input view with a hint, helper text and an error.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType { Filled, Outlined, None }
    public enum ViewPosition { Inside, Outside }

    [ContentProperty("InputView")]
    public class SfTextInputLayout : Layout
    {
        View inputView;
        View trailingView;

        public View InputView
        {
            get { return inputView; }
            set { Release(inputView); inputView = value; Adopt(value); OnPropertyChanged(); }
        }

        public View TrailingView
        {
            get { return trailingView; }
            set { Release(trailingView); trailingView = value; Adopt(value); OnPropertyChanged(); }
        }

        public override System.Collections.Generic.IEnumerable<Element> LogicalChildren
        {
            get
            {
                if (inputView != null)
                    yield return inputView;
                if (trailingView != null)
                    yield return trailingView;
            }
        }

        public bool HasError { get => Get(false); set => Set(value); }
        public string ErrorText { get => Get<string>(); set => Set(value); }
        public string HelperText { get => Get<string>(); set => Set(value); }
        public string Hint { get => Get<string>(); set => Set(value); }
        public Color ContainerBackgroundColor { get => Get(Color.Default); set => Set(value); }
        public ContainerType ContainerType { get => Get(ContainerType.Filled); set => Set(value); }
        public double OutlineCornerRadius { get => Get(4d); set => Set(value); }
        public double UnfocusedStrokeWidth { get => Get(1d); set => Set(value); }
        public ViewPosition TrailingViewPosition { get => Get(ViewPosition.Inside); set => Set(value); }
    }
}
