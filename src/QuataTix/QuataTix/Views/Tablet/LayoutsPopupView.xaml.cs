using MR.Gestures;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SQLite;
using QuataTix.Models;
using QuataTix.SQLite;
using QuataTix.SQLite.LayoutRepo;
using QuataTix.Utils;
using Syncfusion.XForms.Buttons;
using System;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.SfSchedule.XForms;
using QuataTix.Utils.PopUpUtils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamanimation;
using QuataTix.Models.TabletModels;
using QuataTix.Views.Tablet.Calendar.LayoutBuilder;
using Syncfusion.SfNavigationDrawer.XForms;
using QuataTix.ViewModels.Tablet;
using QuataTix.ViewModels.Tablet.Calendar.CalendarLayoutBuilderViewModels;
using QuataTix.ViewModels;
using static QuataTix.Views.Tablet.Calendar.LayoutBuilder.CalendarBuilderView;

namespace QuataTix.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LayoutsPopupView : PopupPage
    {
        public LayoutsPopupView(string layoutName)
        {
            InitializeComponent();
            resetBtn.Clicked += (object sender, EventArgs e) =>
            {
                resetLayout();
            };
            saveBtn.Clicked += (object sender, EventArgs e) =>
            {
                saveEdits();
            };
            deleteBtn.Clicked += (object sender, EventArgs e) =>
            {
                deleteLayout(layoutName);
            };
            this.xIcon.Tapped += (object sender, TapEventArgs e) =>
            {
                CloseClicked();
            };
            this.projectsNumColsLbl.BindingContext = this.projectsSwitch.BindingContext = new ProjectsView("top");
            this.timesheetsNumColsLbl.BindingContext = this.timesheetsSwitch.BindingContext = new TimeSheets("middle");
            this.notificationsNumColsLbl.BindingContext = this.notificationsSwitch.BindingContext = new TimeSheets("bottom");
            this.calendarNumColsLbl.BindingContext = this.calendarSwitch.BindingContext = new TimeSheets("Calendar");

            this.projectsPlusBtn.Clicked += (object sender, EventArgs e) => addViewToLayout(this.projectsSwitch, this.projectsMinusBtn, this.projectsNumColsLbl, this.projectsPlusBtn);
            this.timesheetsPlusBtn.Clicked += (object sender, EventArgs e) => addViewToLayout(this.timesheetsSwitch, this.timesheetsMinusBtn, this.timesheetsNumColsLbl, this.timesheetsPlusBtn);
            this.notificationsPlusBtn.Clicked += (object sender, EventArgs e) => addViewToLayout(this.notificationsSwitch, this.notificationsMinusBtn, this.notificationsNumColsLbl, this.notificationsPlusBtn);
            this.calendarPlusBtn.Clicked += (object sender, EventArgs e) => addViewToLayout(this.calendarSwitch, this.calendarMinusBtn, this.calendarNumColsLbl, this.calendarPlusBtn);

            this.projectsMinusBtn.Clicked += (object sender, EventArgs e) => removeViewFromLayout(this.projectsSwitch, this.projectsMinusBtn, this.projectsNumColsLbl, this.projectsPlusBtn);
            this.timesheetsMinusBtn.Clicked += (object sender, EventArgs e) => removeViewFromLayout(this.timesheetsSwitch, this.timesheetsMinusBtn, this.timesheetsNumColsLbl, this.timesheetsPlusBtn);
            this.notificationsMinusBtn.Clicked += (object sender, EventArgs e) => removeViewFromLayout(this.notificationsSwitch, this.notificationsMinusBtn, this.notificationsNumColsLbl, this.notificationsPlusBtn);
            this.calendarMinusBtn.Clicked += (object sender, EventArgs e) => removeViewFromLayout(this.calendarSwitch, this.calendarMinusBtn, this.calendarNumColsLbl, this.calendarPlusBtn);
        }

        [Obsolete]
        private void saveEdits()
        {
            var toggledSwitches = this.listColumn.Children.Where(child => ((SfSwitch)((Xamarin.Forms.Layout<Xamarin.Forms.View>)child).Children[0]).IsOn).ToList();
            var newProps = JsonConvert.SerializeObject(toggledSwitches);
            var newName = this.layoutNameEntry.Text;
            ((BuilderViewModel)BindingContext).editExistingLayout(this.title.Text, newName, newProps);
            CloseClicked();
        }

        private void resetLayout()
        {
        }

        [Obsolete]
        private void deleteLayout(string layoutName)
        {
            var layout = ((BaseViewModel)BindingContext).dbHelper.lrh.getAllRows().Where(x => x.layoutName.Equals(layoutName)).First();
            App.dbObj.conn.Delete(layout);
            CloseClicked();
        }

        // MORE EXTENDED LOGIC ___________________________________________________________________________________________
        [Obsolete]
        private void addViewToLayout(SfSwitch currentSwitch, SfButton minusBtn, Xamarin.Forms.Label numColsLabel, SfButton plusBtn)
        {
            //If the swith is turned 'on' (being added to the layout view)
            if (!currentSwitch.IsOn)
            {
                currentSwitch.IsOn = true;
                //If +/- controls have not been dispalyed (meaning this is the first switch being flipped), do so.
                if (minusBtn.TranslationX != 0)
                {
                    minusBtn.TranslationX = plusBtn.TranslationX = numColsLabel.TranslationX = 0;
                }
            }
        }

        [Obsolete]
        private void removeViewFromLayout(SfSwitch currentSwitch, SfButton minusBtn, Xamarin.Forms.Label numColsLabel, SfButton plusBtn)
        {
            currentSwitch.IsOn = false;

            var minusIcon = ((LayoutsPopupViewModel)BindingContext).minusIcon;
            var plusIcon = ((LayoutsPopupViewModel)BindingContext).plusIcon;

            minusBtn.TranslationX = minusIcon.X + 3 - currentSwitch.X;
            plusBtn.TranslationX = plusIcon.X + 16 - currentSwitch.X;
            numColsLabel.TranslationX = 25 - currentSwitch.X;
        }

        private void CloseClicked()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        public async void success()
        {
            //hide formFrame and xICon
            formFrame.TranslationX = -600;
            xIcon.TranslationY = -1000;

            //success banner slides in from top
            await successBanner.TranslateTo(0, 400, 100);

            //hold for a second
            await Task.Delay(1000);

            //success banner slides out
            await successBanner.TranslateTo(0, -1000, 300);

            //success banner goes back to top 
            successBanner.TranslationY = -200;

            //removes  form popup
            CloseClicked();
        }
    }
}
