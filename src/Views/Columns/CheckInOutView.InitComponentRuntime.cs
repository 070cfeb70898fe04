/*
 * Builds this view's visual tree at runtime from its XAML markup and then binds each named element
 * to a field of the same name, so the rest of the class can reach the controls directly. The
 * markup must be loaded before any lookup, because the names only exist in the view's name scope
 * once loading has run. The fields cover the date and time labels, the date arrow buttons, the
 * location buttons, the check-in and check-out controls and a loading panel.
 */
#pragma warning disable
[assembly: global::Xamarin.Forms.Xaml.XamlResourceIdAttribute("QuataTix.Views.Columns.CheckInOutView.xaml", "Views/Columns/CheckInOutView.xaml", typeof(global::QuataTix.Views.Columns.CheckInOutView))]
namespace QuataTix.Views.Columns {
    
    
    public partial class CheckInOutView : global::Xamarin.Forms.ContentView {

        /// <summary>
        /// Runtime counterpart to compiled XAML initialisation: it parses the markup and then
        /// resolves every named element, so it must run before any field it sets is read.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime() {
            // Populates the view's content and registers each x:Name in its name scope, which the
            // lookups below depend on.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CheckInOutView));
            // Each lookup asks for a specific type, so the element's type in the markup must match
            // the field's type.
            mainGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "mainGrid");
            weekDayLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "weekDayLabel");
            dateLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "dateLabel");
            timeLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "timeLabel");
            leftArrrowDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfButton>(this, "leftArrrowDate");
            rightArrrowDate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfButton>(this, "rightArrrowDate");
            locationOfficeBtn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfButton>(this, "locationOfficeBtn");
            locationHomeBtn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfButton>(this, "locationHomeBtn");
            locationClientBtn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfButton>(this, "locationClientBtn");
            accountedTimeLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "accountedTimeLabel");
            // This one resolves a Span, a piece of formatted label text rather than a view, so the
            // markup must name a span inside a label's formatted text.
            accountedTime = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Span>(this, "accountedTime");
            checkInBtn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfButton>(this, "checkInBtn");
            // The check-in and check-out times sit in Syncfusion text input layouts that wrap
            // standard time pickers.
            checkInLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout>(this, "checkInLayout");
            checkInCheckMark = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "checkInCheckMark");
            checkInTime = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.TimePicker>(this, "checkInTime");
            checkOutBtn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfButton>(this, "checkOutBtn");
            checkOutLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout>(this, "checkOutLayout");
            checkOutCheckMark = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "checkOutCheckMark");
            checkOutTime = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.TimePicker>(this, "checkOutTime");
            loading = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "loading");
        }
    }
}
