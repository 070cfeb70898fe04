using QuataTix.API;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Notifications;
using QuataTix.Stores;
using QuataTix.Views.Columns;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneMainPage : ContentPage
    {
        public PhoneMainPage()
        {
            InitializeComponent();
        }
    }
}
