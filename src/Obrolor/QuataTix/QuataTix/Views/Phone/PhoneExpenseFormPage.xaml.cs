using Xamarin.Forms;

namespace QuataTix.Views.Phone
{
    public partial class PhoneExpenseFormPage : ContentPage
    {
    }
}
