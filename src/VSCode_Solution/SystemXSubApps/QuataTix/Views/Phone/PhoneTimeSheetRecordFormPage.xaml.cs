using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.RichTextEditor;
using Syncfusion.XForms.TextInputLayout;
using SystemXEverywhere.Models;
using SystemXEverywhere.Services;
using QuataTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuataTix.Services;
using SystemXEverywhere.Tools.DataCaching;
using Syncfusion.XForms.Buttons;

namespace QuataTix.Views.Phone
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneTimeSheetRecordFormPage : ContentPage
    {
        public PhoneTimeSheetRecordFormPage()
        {
            InitializeComponent();
        }
    }
}
