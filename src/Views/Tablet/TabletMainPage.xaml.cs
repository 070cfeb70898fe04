using QuataTix.Classes;
using QuataTix.Cloud;
using QuataTix.Models;
using QuataTix.Resx;
using QuataTix.Utilities;
using QuataTix.Addons.Gesture;
using Rg.Plugins.Popup.Contracts;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.SfSchedule.XForms;
using Syncfusion.XForms.TabView;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Constants = QuataTix.Utilities.Constants;
using Color = System.Drawing.Color;
using Image = Xamarin.Forms.Image;
using Microsoft.AspNetCore.SignalR.Client;
using QuataTix.Views.Columns;
using QuataTix.Views.Dialogs;
using Syncfusion.SfProgressBar.XForms;
using QuataTix.Views.Mobile;


namespace QuataTix.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TabletMainPage : ContentPage, ICallMainInterface
    {
        public TabletMainPage()
        {
            InitializeComponent();

            InitInstance();

            _ = new PopupFilterColumnViewModel();
            _ = new PopupFilterColumnView();

            mobileContainer.ResetMobileVariable();
            notifcalendar.NumberOfWeeksInView = 6;

            sidebarUserName.Text = cloudDataStore.UiData.UserName;
            sidebarUserIcon.Text = $"{cloudDataStore.UiData.UserName[0]}";
        }

        string clientChanged;
        MobileMainPage mobileContainer = new MobileMainPage();

        //Disable or Enable Header to top 
        public void CallMainInterface(bool boolVisible, string ON_OFF)
        {
            if (ON_OFF == "OFF")
            {
                headerBorder.IsVisible = false;
            }
            else if (ON_OFF == "ON")
            {
                headerBorder.IsVisible = true;
            }
        }

        //Check box 

        public bool CheckInOutLocationServices
        {
            get { return checkInInController.ChkLocService.IsChecked; }
            set
            {
                if (checkInInController.ChkLocService.IsChecked == value)
                    return;
                checkInInController.ChkLocService.IsChecked = value;
            }
        }

        public bool CheckInOutNearestSite
        {
            get { return checkInInController.ChkSiteFind.IsChecked; }
            set
            {
                if (checkInInController.ChkSiteFind.IsChecked == value)
                    return;
                checkInInController.ChkSiteFind.IsChecked = value;
            }
        }

        public bool CheckInOutNewSite
        {
            get { return checkInInController.ChkNewSite.IsChecked; }
            set
            {
                if (checkInInController.ChkNewSite.IsChecked == value)
                    return;

                checkInInController.ChkNewSite.IsChecked = value;
            }
        }

        public async void UpdatedProjectCreated(string clientCreated, string projectCreated)
        {
            clientChanged = clientCreated;
            projectsColumnView.SelectionChanged -= OnProjectsClicked;

            UpdateInProgressCheckInOutView();

            try
            {
                while (cloudDataStore.ClientsData == null || cloudDataStore.ProjectData == null || cloudDataStore.CheckInOutData == null)
                {
                    await Console.Out.WriteLineAsync("Waiting" + DateTime.Now);
                }

                projectsColumnView.SetProjectListToSelected(projectCreated);
                await projectsColumnView.ThisHubConnection.InvokeAsync("StartCheckInOut", cloudDataStore.projectData.RecordIdFromString(projectCreated));

                projectsColumnView.SelectionChanged += OnProjectsClicked;
            }
            catch (Exception)
            {
                //Possible exceptions could be due to the lists not populating before it tries to find the newly created values
                Device.BeginInvokeOnMainThread(() => UpdateCheckInOutFormProgressStatus("LocationChange"));
                Device.BeginInvokeOnMainThread(() => UpdateCheckInOutNullView("LocationChange"));
                projectsColumnView.SelectionChanged += OnProjectsClicked;
            }
        }

        public async void ResetProjectFormValidation(string formSubmission)
        {
            ProjectType = "";
            AssignedRole = "";
            ProjectDescription = "";
            ProjectResponseBanner.IsVisible = false;
            createProjectDescriptorStack.IsVisible = false;
            createProjectLabelContainerStack.IsVisible = true;

            if (formSubmission == "Creation" && clientChanged != null)
            {
                string nameOfTask = $"User has submitted a new project record under client: {clientChanged}";
                await ExceptionService.LogUserInteraction(nameOfTask);
            }
            else if (formSubmission == "Cancellation")
            {
                string nameOfTask = $"User has cancelled new project creation";
                await ExceptionService.LogUserInteraction(nameOfTask);
            }

            RefreshProjectList();

        }
    }
}
