/*
 * Runs a popup form that creates or edits a time sheet record from a client, a project or other
 * activity, a work shift, a date, a description, hours and minutes. The three constructors prepare
 * the form for a blank record, for a new record preset from a project and optional date, or for an
 * existing record, and each wires createBtn to Create or Update. The client and project lists are
 * loaded by async void calls that the constructors do not wait for, and the client and
 * radio-button handlers reload the project list while the form is open. Submitting validates the
 * form and sends a MessagingCenter message before calling TimeSheetsService; a "success" reply
 * closes the popup and announces the change, and any other reply appears in the error banner.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.ComboBox;
using QuataTix.ViewModels.Tablet;
using Xamarin.Forms.Xaml;
using QuataTix.Services;
using QuataTix.Models;
using MR.Gestures;

namespace QuataTix.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeSheetRecordPopupView : PopupPage
    {
        /// <summary>
        /// Replaced with a fresh instance by InitializeModels and used only as the BindingContext
        /// in this file.
        /// </summary>
        private TimeSheetRecordPopupViewModel _viewModel;
        public TimeSheetRecordPopupView()
        {
            InitializeComponent();

            InitializeModels();

            // The project list is not loaded here; it is filled later by the client or
            // radio-button handlers once a client is chosen.
            PopulateClientsDropDown();


            createBtn.Clicked += (s, e) => Create(s, e);
        }

        // For New and Other Activities Time Sheet Record
        public TimeSheetRecordPopupView(ProjectModel project, DateTime? date) {
            InitializeComponent();
            InitializeModels();

            // Set Current Date if Date is Null
            if (date != null) {
                // A passed date presets the picker, and a null date falls back to the current date
                // and time.
                dateEntry.Date = date.Value;
            } else {
                dateEntry.Date = DateTime.Now;
            }

            // Master Detail Project created previously
            PopulateClientsDropDown(project.ClientId);
            // This overload is the only one taking two arguments, and it also selects the given
            // project; it runs alongside the client load without waiting for it.
            PopulateProjectsDropDown(project.ClientId, project.Id);

            createBtn.Clicked += (s, e) => Create(s, e);
        }

        // For Editing Existing Time Sheet Record
        public TimeSheetRecordPopupView(TimeSheetDetailListModel record, DateTime date, bool isTypeOpen)
        {
            InitializeComponent();

            InitializeModels();


            // Text
            if (isTypeOpen) {
                title.Text = "EDIT TIME SHEET";
            } else {
                title.Text = "TIME SHEET";
            }
            createBtn.Text = "\uE802 Update";


            // Populate All Form Fields
            PopulateClientsDropDown(record.ClientId);
            PopulateProjectsDropDown(record.ClientId, record.ProjectId);

            // Only "C" ticks the checkbox; any other value leaves it unticked.
            if (record.ComplimentaryWorkString == "C") {
                complimentaryCheckBox.IsChecked = true;
            }

            workShiftDropdown.SelectedItem = record.WorkShift;
            dateEntry.Date = date;
            descriptionEntry.Text = record.DescriptionOfActivities;
            // The numbers are shown as text so that ValidateForm and Update can parse them back
            // later.
            hoursEntry.Text = record.TimeSpentInHours.ToString();
            minutesEntry.Text = record.TimeSpentInMin.ToString();


            // The lambda captures record, so Update can send its Id back with the edited fields.
            createBtn.Clicked += (s, e) => Update(s, record, e);
            // When isTypeOpen is false the submit button is hidden, so no update can be sent from
            // this popup.
            createBtn.IsVisible = isTypeOpen;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        [Obsolete]
        async void Create(object sender, EventArgs e) {
            // Hides any banner left from an earlier attempt before validating again.
            errorBanner.IsVisible = false;

            bool isFormValid = ValidateForm();
            if (isFormValid) {
                MessagingCenter.Send(this, "started loading");

                int projectId;
                try {
                    // SelectedItem holds a SimpleProjectModel in project mode and an
                    // OtherActivityModel in other-activity mode; with the wrong type, "as" yields
                    // null and reading Id throws, so the catch retries with the other type.
                    projectId = (projectDropdown.SelectedItem as SimpleProjectModel).Id;
                } catch {
                    projectId = (projectDropdown.SelectedItem as OtherActivityModel).Id;
                }

                // Int32.Parse succeeds here because ValidateForm has already rejected unparseable
                // text and set an empty field to "0". IsComplimentary is 1 only when IsChecked is
                // true, and 0 when it is false or null. WorkShift is not checked by ValidateForm
                // and may be null.
                var response = await TimeSheetsService.CreateTimeSheetRecord(
                    new TimeSheetRecordSubmitModel {
                        ProjectId = projectId,
                        ClientId = (clientDropdown.SelectedItem as ClientModel).Id,
                        DurationHours = Int32.Parse(hoursEntry.Text),
                        DurationMinutes = Int32.Parse(minutesEntry.Text),
                        IsComplimentary = Convert.ToInt16((complimentaryCheckBox.IsChecked == true ? 1: 0)),
                        Description = descriptionEntry.HtmlText,
                        TimeAttendanceDate = dateEntry.Date,
                        WorkShift = (string) workShiftDropdown.SelectedItem
                    });

                // Only the exact string "success" closes the popup; any other reply is shown as
                // the error text.
                if (response == "success") {
                    await PopupNavigation.PopAsync(true);

                    // Let know time sheet page that a new ts was added
                    MessagingCenter.Send(this, "new time sheet record added");
                } else {
                    ShowError(response);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as Create, but adds the original record's Id and calls
        /// UpdateTimeSheetRecord.
        /// </summary>
        async void Update(object sender, TimeSheetDetailListModel timeSheetRecord, EventArgs e) {
            errorBanner.IsVisible = false;

            bool isFormValid = ValidateForm();
            if (isFormValid) {
                MessagingCenter.Send(this, "started loading");

                int projectId;
                try {
                    projectId = (projectDropdown.SelectedItem as SimpleProjectModel).Id;
                } catch {
                    projectId = (projectDropdown.SelectedItem as OtherActivityModel).Id;
                }

                var response = await TimeSheetsService.UpdateTimeSheetRecord(
                    new TimeSheetRecordSubmitModel {
                        Id = timeSheetRecord.Id,
                        ProjectId = projectId,
                        ClientId = (clientDropdown.SelectedItem as ClientModel).Id,
                        DurationHours = Int32.Parse(hoursEntry.Text),
                        DurationMinutes = Int32.Parse(minutesEntry.Text),
                        IsComplimentary = Convert.ToInt16((complimentaryCheckBox.IsChecked == true ? 1: 0)),
                        Description = descriptionEntry.HtmlText,
                        TimeAttendanceDate = dateEntry.Date,
                        WorkShift = (string) workShiftDropdown.SelectedItem
                    });

                if (response == "success") {
                    await PopupNavigation.PopAsync(true);

                    // Let know time sheet page that a ts was updated
                    MessagingCenter.Send(this, "time sheet record updated");
                } else {
                    ShowError(response);
                }
            }
        }

        [Obsolete]
        async void xIcon_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            // Turns the close icon red before the popup is dismissed.
            xIcon.TextColor = Color.FromHex("EC0000");

            MessagingCenter.Send(this, "close action button menu");
            await PopupNavigation.PopAsync(true);
        }

        /// <summary>
        /// Returns false and highlights the failing fields when a field is missing or invalid. For
        /// example, hours "2" with minutes "" passes and sets minutes to "0"; both empty fails as
        /// isTimeEmpty; hours "abc" fails as isTimeInvalid.
        /// </summary>
        bool ValidateForm() {
            bool isProjectEmpty = projectDropdown.SelectedItem == null;
            bool isClientEmpty = clientDropdown.SelectedItem == null;
            bool isHoursEmpty = String.IsNullOrEmpty(hoursEntry.Text);
            bool isMinutesEmpty = String.IsNullOrEmpty(minutesEntry.Text);
            bool isTimeEmpty = isHoursEmpty && isMinutesEmpty;
            // A time field counts as valid when it is empty or parses as an Int32.
            bool isTimeInvalid = !(isHoursEmpty || Int32.TryParse(hoursEntry.Text, out _)) || !(isMinutesEmpty || Int32.TryParse(minutesEntry.Text, out _));

            if(isProjectEmpty || isClientEmpty || isTimeEmpty || isTimeInvalid) {
                ShowError("Make sure all fields are filled out.");

                if (isProjectEmpty) projectDropdown.BackgroundColor = Color.FromHex("FFA2A2");
                if (isClientEmpty) clientDropdown.BackgroundColor = Color.FromHex("FFA2A2");
                if (isTimeEmpty || isTimeInvalid) {
                    hoursEntryLayout.BackgroundColor = Color.FromHex("FFA2A2");
                    minutesEntryLayout.BackgroundColor = Color.FromHex("FFA2A2");
                }

                return false;
            } else if(isHoursEmpty) {
                hoursEntry.Text = "0";
            } else if(isMinutesEmpty) {
                minutesEntry.Text = "0";
            }

            return true;
        }

        void InitializeModels() {
            _viewModel = new TimeSheetRecordPopupViewModel();
            BindingContext = _viewModel;
        }

        /// <summary>
        /// Loads the clients without selecting one; the parameterised overload below does the same
        /// and also preselects a client.
        /// </summary>
        async void PopulateClientsDropDown()
        {
            var data = await ClientsService.GetList();
            clientDropdown.DataSource = data;
            clientDropdown.DisplayMemberPath = "Name";
        }
        async void PopulateClientsDropDown(int? selectedClientId)
        {
            var data = await ClientsService.GetList();

            clientDropdown.DataSource = data;
            clientDropdown.DisplayMemberPath = "Name";

            if (selectedClientId != null) {
                // List.Find returns null when no client has that Id, which leaves the dropdown
                // with no selection.
                clientDropdown.SelectedItem = data.Find(client => (client.Id) == selectedClientId);
            }
        }
        /// <summary>
        /// Loads the projects of one client. The dropdown is re-enabled only when that client has
        /// at least one project; otherwise it keeps the state set by its caller and shows "No
        /// Projects".
        /// </summary>
        async void PopulateProjectsDropDown(int clientId)
        {
            var data = await ProjectsService.GetClientProjects(clientId);

            projectDropdown.DataSource = data;
            projectDropdown.DisplayMemberPath = "ProjectName";

            // Verify if Client has Projects
            if (data.Count == 0) {
                projectDropdown.Watermark = "No Projects";
            } else {
                projectDropdown.Watermark = "Select a project";
                ToggleProjectDropDown(true);
            }
        }
        /// <summary>
        /// Does nothing when clientId is null. Otherwise it looks for projectId among the client's
        /// projects and, if none matches, treats the Id as an other activity, ticks the
        /// other-activity radio button and selects the match from a separately fetched activity
        /// list.
        /// </summary>
        async void PopulateProjectsDropDown(int? clientId, int projectId)
        {
            // Project Creation from Project MasterDetail
            if (clientId != null) {
                var projectsData = await ProjectsService.GetClientProjects((int) clientId);

                projectDropdown.DataSource = projectsData;
                projectDropdown.DisplayMemberPath = "ProjectName";

                projectDropdown.SelectedItem = projectsData.Find((project) => project.Id == projectId);

                // Verify if was not a project but an other activity
                if (projectDropdown.SelectedItem == null) {
                    otherActivityRadioBtn.IsChecked = true;

                    var activitiesData = await ProjectsService.GetOtherActivities();
                    projectDropdown.SelectedItem = activitiesData.Find((activity) => activity.Id == projectId);
                }

                ToggleProjectDropDown(true);
            }
        }
        /// <summary>
        /// Replaces the project list with the other activities, which display their Name instead of
        /// ProjectName.
        /// </summary>
        async void PopulateProjectsDropDownWithOtherActivities()
        {
            var data = await ProjectsService.GetOtherActivities();

            // Clear all before populating
            projectDropdown.Clear();

            projectDropdown.DataSource = data;
            projectDropdown.DisplayMemberPath = "Name";
            projectDropdown.Watermark = "Select an other activity";
            ToggleProjectDropDown(true);
        }


        /// <summary>
        /// Reacts only in project mode, because the other-activity list does not depend on the
        /// client. The dropdown is disabled first, so no project can be picked while the new list
        /// loads.
        /// </summary>
        void ClientDropDownSelectionChanged(System.Object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (projectRadioBtn.IsChecked == true) {
                ToggleProjectDropDown(false);

                var selectedClient = clientDropdown.SelectedItem as ClientModel;

                if (selectedClient != null) PopulateProjectsDropDown(selectedClient.Id);
            }
        }

        /// <summary>
        /// The disabled state is grey with a "-" watermark. The enabled color comes from the app
        /// resource "formFieldGreen", and the cast throws if that key is missing.
        /// </summary>
        void ToggleProjectDropDown(bool enable) {
            if (enable==false) {
                projectDropdown.IsEnabled = false;
                projectDropdown.BackgroundColor = Color.FromHex("#CFCFCF");
                projectDropdown.Watermark = "-";
            } else {
                projectDropdown.IsEnabled = true;
                projectDropdown.BackgroundColor = (Color) Application.Current.Resources["formFieldGreen"];
            }
        }

        // Other Activity Selection
        void OtherActivityRadioBtnStateChanged(System.Object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            // Acts only when the button becomes checked; switching back to projects is handled by
            // ProjectRadioBtnStateChanged.
            if (otherActivityRadioBtn.IsChecked == true) {
                PopulateProjectsDropDownWithOtherActivities();
            }
        }
        // Project Radio Selection
        void ProjectRadioBtnStateChanged(System.Object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            // With a client selected, this reloads that client's projects; without one, it only
            // disables the project dropdown.
            if (clientDropdown.SelectedValue != null && projectRadioBtn.IsChecked == true) {
                var selectedClient = clientDropdown.SelectedItem as ClientModel;

                PopulateProjectsDropDown(selectedClient.Id);
            } else if (projectRadioBtn.IsChecked == true) {
                ToggleProjectDropDown(false);
            }
        }

        /// <summary>
        /// Sets the message and shows the banner, then fades it to full opacity over 500 ms;
        /// callers do not wait for the fade.
        /// </summary>
        async void ShowError(string msg)
        {
            errorMessage.Text = msg;
            errorBanner.IsVisible = true;
            await errorBanner.FadeTo(1.0, 500);
        }
    }
}
