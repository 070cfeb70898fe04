using Rg.Plugins.Popup.Pages;
using QuataTix.Controls;
using QuataTix.Enums.Mobile;
using QuataTix.Helpers;
using QuataTix.Interfaces;
using QuataTix.Models.Mobile.StoredProcedures;
using QuataTix.Repositories;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeSheetSummaryPopupView : PopupPage
    {
    }
}
