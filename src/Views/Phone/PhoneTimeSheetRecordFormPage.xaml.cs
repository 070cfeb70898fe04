/*
 * Code-behind for a phone page that creates, edits or shows a single time sheet record. Its three
 * constructors differ in how they prefill the form: empty, preset to a project and date, or loaded
 * from an existing record and optionally made read-only. Client, project and other-activity lists
 * come from ClientsService and ProjectsService through async void helpers, so the lists fill in
 * after the constructor returns. The radio buttons and the client selection decide whether the
 * project dropdown holds the client's projects or the other activities. Submitting validates the
 * inputs, sends a TimeSheetRecordSubmitModel to TimeSheetsService, and on a "success" reply pops
 * the page and notifies listeners through MessagingCenter.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using System;
using System.Collections.Generic;
using QuataTix.Models;
using QuataTix.Services;
using QuataTix.ViewModels.Tablet;
using Xamanimation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneTimeSheetRecordFormPage : ContentPage
    {
        /// <summary>
        /// Created fresh by InitializeModels in every constructor and used as the page's
        /// BindingContext.
        /// </summary>
        public TimeSheetRecordPopupViewModel viewModel;

        public PhoneTimeSheetRecordFormPage()
        {
            InitializeComponent();

            InitializeModels();

            // Not awaited, so the client list may arrive after the page is already shown; no
            // project list is loaded until a client is picked.
            PopulateClientsDropDown();

            createBtn.Clicked += (s, e) => Create(s, e);
        }

        public PhoneTimeSheetRecordFormPage(ProjectModel project, DateTime? date)
        {
            InitializeComponent();

            InitializeModels();

            // A null date falls back to the current local date and time.
            if (date.HasValue)
            {
                dateEntry.Date = date.Value;
            }
            else
            {
                dateEntry.Date = DateTime.Now;
            }

            // Selecting the client here may also raise ClientDropDownSelectionChanged, so project
            // loading can start from that handler as well as from the next call.
            PopulateClientsDropDown(project.ClientId);

            PopulateProjectsDropDown(project.ClientId, project.Id);

            createBtn.Clicked += (s, e) => Create(s, e);
        }

        public PhoneTimeSheetRecordFormPage(TimeSheetDetailListModel record, DateTime date, bool isTypeOpen)
        {
            InitializeComponent();

            InitializeModels();

            // isTypeOpen picks between edit mode and view mode; in view mode every input is locked
            // and the submit button is hidden further down.
            if (isTypeOpen)
            {
                title.Text = "EDIT TIME SHEET RECORD";
            }
            else
            {
                title.Text = "TIME SHEET RECORD";
                radioGroup.IsVisible = false;
                complimentaryCheckBox.IsVisible = false;
                clientDropdown.IsEditableMode = false;
                projectDropdown.IsEditableMode = false;
                dateEntry.IsEnabled = false;
                workShiftDropdown.IsEnabled = false;
                hoursEntry.IsReadOnly = true;
                minutesEntry.IsReadOnly = true;
                descriptionEntry.IsEnabled = false;
            }

            createBtn.Text = "\uE802 UPDATE";

            PopulateClientsDropDown(record.ClientId);

            PopulateProjectsDropDown(record.ClientId, record.ProjectId);

            // Only the exact string "C" marks the record as complimentary; any other value leaves
            // the box unchecked.
            if (record.ComplimentaryWorkString == "C")
            {
                complimentaryCheckBox.IsChecked = true;
            }

            workShiftDropdown.SelectedItem = record.WorkShift;

            dateEntry.Date = date;

            descriptionEntry.Text = record.DescriptionOfActivities;

            hoursEntry.Text = record.TimeSpentInHours.ToString();

            minutesEntry.Text = record.TimeSpentInMin.ToString();

            // The handler captures the record so that Update can send back its Id.
            createBtn.Clicked += (s, e) => Update(s,record, e);

            createBtn.IsVisible = isTypeOpen;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();


        }

        /// <summary>
        /// Reads every field only after ValidateForm passes, so the int.Parse calls below get text
        /// that int.TryParse has already accepted.
        /// </summary>
        [Obsolete]
        async void Create(object sender, EventArgs e)
        {
            errorMessage.IsVisible = false;

            if (ValidateForm())
            {
                short isComplimentary;
                if (complimentaryCheckBox.IsChecked == true)
                {
                    isComplimentary = 1;
                }
                else
                {
                    isComplimentary = 0;
                }

                int projectId;
                // When the selection is not a SimpleProjectModel, the as-cast yields null and
                // reading Id throws; the catch then reads the selection as an OtherActivityModel,
                // whose Id is sent in the same ProjectId field.
                try
                {
                    projectId = (projectDropdown.SelectedItem as SimpleProjectModel).Id;
                }
                catch
                {
                    projectId = (projectDropdown.SelectedItem as OtherActivityModel).Id;
                }


                // When the editor's HTML equals this string it is replaced by "<p></p>" before
                // sending; any other content is sent as entered.
                string defaultDescription = "<p><br></p>";
                string response = await TimeSheetsService.CreateTimeSheetRecord(new TimeSheetRecordSubmitModel()
                {
                    ProjectId = projectId,
                    ClientId = (clientDropdown.SelectedItem as ClientModel).Id,
                    DurationHours = int.Parse(hoursEntry.Text),
                    DurationMinutes = int.Parse(minutesEntry.Text),
                    IsComplimentary = isComplimentary,
                    Description = (descriptionEntry.HtmlText != defaultDescription) ? descriptionEntry.HtmlText : "<p></p>",
                    TimeAttendanceDate = dateEntry.Date,
                    WorkShift = (string)workShiftDropdown.SelectedItem
                });

                // The service reply is compared to the literal "success"; any other string is
                // treated as an error message and shown as is.
                if(response == "success")
                {
                    // The page is popped before the messages go out, so subscribers react after
                    // navigation has returned to the previous page.
                    await Navigation.PopAsync();
                    MessagingCenter.Send(this, "new time sheet record added");
                    MessagingCenter.Send(this, "close action button menu");
                }
                else
                {
                    ShowError(response);
                }
            }
        }
        
        /// <summary>
        /// Follows the same steps as Create but sends the original record Id and the editor HTML
        /// unchanged, with no substitution for the default description.
        /// </summary>
        async void Update(object sender, TimeSheetDetailListModel timeSheetRecord, EventArgs e)
        {
            errorMessage.IsVisible = false;

            if (ValidateForm())
            {
                short isComplimentary;
                if (complimentaryCheckBox.IsChecked == true)
                {
                    isComplimentary = 1;
                }
                else
                {
                    isComplimentary = 0;
                }

                int projectId;
                try
                {
                    projectId = (projectDropdown.SelectedItem as SimpleProjectModel).Id;
                }
                catch
                {
                    projectId = (projectDropdown.SelectedItem as OtherActivityModel).Id;
                }

                TimeSheetRecordSubmitModel record = new TimeSheetRecordSubmitModel()
                {
                    Id = timeSheetRecord.Id,
                    ProjectId = projectId,
                    ClientId = (clientDropdown.SelectedItem as ClientModel).Id,
                    DurationHours = int.Parse(hoursEntry.Text),
                    DurationMinutes = int.Parse(minutesEntry.Text),
                    IsComplimentary = isComplimentary,
                    Description = descriptionEntry.HtmlText,
                    TimeAttendanceDate = dateEntry.Date,
                    WorkShift = (string)workShiftDropdown.SelectedItem
                };

                string response = await TimeSheetsService.UpdateTimeSheetRecord(record);

                if (response == "success")
                {
                    await Navigation.PopAsync();
                    // Unlike the create message, this one carries the record Id so listeners can
                    // tell which entry changed.
                    MessagingCenter.Send(this, "time sheet record updated", record.Id);
                    MessagingCenter.Send(this, "close action button menu");
                }
                else
                {
                    ShowError(response);
                }
            }
        }
        
        /// <summary>
        /// Tints the close icon red, asks the action button menu to close, then leaves the page
        /// without saving.
        /// </summary>
        async void xIcon_Tapped(System.Object sender, MR.Gestures.TapEventArgs e)
        {
            xIcon.TextColor = Color.FromHex("EC0000");
            MessagingCenter.Send(this, "close action button menu");
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Clears all four error flags first, then sets one for each failing field, so every
        /// problem shows at once rather than one per tap.
        /// </summary>
        private bool ValidateForm()
        {
            bool projectNull = (projectDropdown.SelectedItem == null);
            bool clientNull = (clientDropdown.SelectedItem == null);
            bool hoursEmpty = string.IsNullOrEmpty(hoursEntry.Text);
            bool minutesEmpty = string.IsNullOrEmpty(minutesEntry.Text);
            // int.TryParse also fails on empty text, so an empty field counts as invalid, while
            // hoursEmpty only picks the message; for example "" gives "Hours are required" and
            // "1.5" gives "Hours must be a whole number".
            bool hoursInvalid = !int.TryParse(hoursEntry.Text, out _);
            bool minutesInvalid = !int.TryParse(minutesEntry.Text, out _);

            clientDropdownInput.HasError = false;
            projectDropdownInput.HasError = false;
            hoursEntryLayout.HasError = false;
            minutesEntryLayout.HasError = false;

            if (projectNull || clientNull || (hoursInvalid) || (minutesInvalid))
            {
                if (clientNull)
                {
                    clientDropdownInput.HasError = true;
                    clientDropdownInput.ErrorText = "Client is required";
                }
                if (projectNull)
                {
                    projectDropdownInput.HasError = true;
                    projectDropdownInput.ErrorText = "Project is required";
                }
                if (hoursInvalid)
                {
                    hoursEntryLayout.HasError = true;
                    hoursEntryLayout.ErrorText = hoursEmpty ? "Hours are required" : "Hours must be a whole number";
                }
                if (minutesInvalid)
                {
                    minutesEntryLayout.HasError = true;
                    minutesEntryLayout.ErrorText = minutesEmpty ? "Minutes are required" : "Minutes must be a whole number";
                }
                return false;
            }
            if (hoursEmpty)
            {
                hoursEntry.Text = "0";
            }
            if (minutesEmpty)
            {
                minutesEntry.Text = "0";
            }
            return true;
        }

        #region INITIALIZATION METHODS
        private void InitializeModels()
        {
            viewModel = new TimeSheetRecordPopupViewModel();
            BindingContext = viewModel;
        }

        /// <summary>
        /// Used by the parameterless constructor, where nothing is preselected.
        /// </summary>
        private async void PopulateClientsDropDown()
        {
            List<ClientModel> clients = await ClientsService.GetList();
            clientDropdown.DataSource = clients;
            clientDropdown.DisplayMemberPath = "Name";
        }

        private async void PopulateClientsDropDown(int? selectedClientId)
        {
            List<ClientModel> clients = await ClientsService.GetList();
            clientDropdown.DataSource = clients;
            clientDropdown.DisplayMemberPath = "Name";
            if (selectedClientId.HasValue)
            {
                // If no client has that Id, Find returns null and the dropdown stays unselected.
                clientDropdown.SelectedItem = clients.Find(client => client.Id == selectedClientId);
            }
        }

        /// <summary>
        /// Loads the projects of one client into the project dropdown. The check comes after the
        /// await: if the user switched to other activities while the request was running, the
        /// result is dropped so it cannot overwrite the activity list.
        /// </summary>
        private async void PopulateProjectsDropDown(int clientId)
        {
            List<SimpleProjectModel> projects = await ProjectsService.GetClientProjects(clientId);
            if (otherActivityRadioBtn.IsChecked == true)
            {
                return;
            }
            projectDropdown.DataSource = projects;
            projectDropdown.DisplayMemberPath = "ProjectName";

            // With no projects the dropdown is not re-enabled, so it stays in the disabled state
            // set by ClientDropDownSelectionChanged or ProjectRadioBtnStateChanged, now labelled
            // "No Projects".
            if (projects.Count == 0)
            {
                projectDropdown.Watermark = "No Projects";
            }
            else
            {
                projectDropdown.Watermark = "Select a project";
                projectTitle.Text = "Project";
                ToggleProjectDropDown(true);
            }
        }

        /// <summary>
        /// Prefills the project dropdown for an existing record or a preset project. The Id is
        /// first looked up among the client's projects; if nothing matches, it is taken to be an
        /// other activity, so the radio button is switched and the Id is looked up again in that
        /// list.
        /// </summary>
        private async void PopulateProjectsDropDown(int? clientId, int projectId)
        {
            // Without a client Id nothing is loaded and the dropdown keeps its XAML defaults.
            if (clientId.HasValue)
            {
                List<SimpleProjectModel> projects = await ProjectsService.GetClientProjects(clientId.Value);
                projectDropdown.DataSource = projects;
                projectDropdown.DisplayMemberPath = "ProjectName";
                projectDropdown.SelectedItem = projects.Find(project => project.Id == projectId);
                if (projectDropdown.SelectedItem == null)
                {
                    otherActivityRadioBtn.IsChecked = true;
                    List<OtherActivityModel> otherActivities = await ProjectsService.GetOtherActivities();
                    projectDropdown.SelectedItem = otherActivities.Find(activity => activity.Id == projectId);
                }
                ToggleProjectDropDown(true);
            }
        }
        #endregion

        #region DROPDOWN HELPER METHODS

        /// <summary>
        /// Swaps the dropdown's source to the other-activity list and relabels the field.
        /// </summary>
        private async void PopulateProjectsDropDownWithOtherActivities()
        {   
            List<OtherActivityModel> otherActivities = await ProjectsService.GetOtherActivities();
            // The current selection is read before Clear so that an other activity that was
            // already chosen is selected again after the reload; a selected project yields null
            // here and matches nothing.
            OtherActivityModel selectedActivity = projectDropdown.SelectedItem as OtherActivityModel;
            projectDropdown.Clear();
            projectDropdown.DataSource = otherActivities;
            projectDropdown.SelectedItem = otherActivities.Find(activity => activity.Id == selectedActivity?.Id);
            projectDropdown.DisplayMemberPath = "Name";
            projectDropdown.Watermark = "Select an other activity";
            projectTitle.Text = "Other Activity";
            ToggleProjectDropDown(true);
        }

        /// <summary>
        /// Reacts only in project mode. The dropdown is disabled until the new client's projects
        /// arrive, so a project from the previous client cannot be picked meanwhile.
        /// </summary>
        private void ClientDropDownSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (projectRadioBtn.IsChecked == true)
            {
                ToggleProjectDropDown(false);
                ClientModel selectedClient = clientDropdown.SelectedItem as ClientModel;
                if (selectedClient != null)
                {
                    PopulateProjectsDropDown(selectedClient.Id);
                }
            }
        }

        /// <summary>
        /// Enabling uses the "formFieldGreen" colour from the application resources; disabling
        /// greys the field and sets the watermark to "-", which a later load may replace.
        /// </summary>
        private void ToggleProjectDropDown(bool enable)
        {
            if (enable)
            {
                projectDropdown.IsEnabled = true;
                projectDropdownInput.ContainerBackgroundColor = (Color)Application.Current.Resources["formFieldGreen"];
            }
            else
            {
                projectDropdown.IsEnabled = false;
                projectDropdownInput.ContainerBackgroundColor = Color.FromHex("#A5A5A5");
                projectDropdown.Watermark = "-";
            }
        }
        #endregion

        #region RADIO BUTTON EVENTS
        /// <summary>
        /// Reacts only to the button becoming checked; switching back to projects is handled by
        /// ProjectRadioBtnStateChanged.
        /// </summary>
        private void OtherActivityRadioBtnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (otherActivityRadioBtn.IsChecked == true)
            {
                PopulateProjectsDropDownWithOtherActivities();
            }
        }

        /// <summary>
        /// With a client chosen, checking this button reloads that client's projects; with none
        /// chosen, the dropdown is disabled until a client is picked.
        /// </summary>
        private void ProjectRadioBtnStateChanged(object sender, StateChangedEventArgs e)
        {
            if(clientDropdown.SelectedValue != null)
            {
                if (projectRadioBtn.IsChecked == true)
                {
                    ClientModel selectedClient = clientDropdown.SelectedItem as ClientModel;
                    PopulateProjectsDropDown(selectedClient.Id);
                }
            }
            else if (projectRadioBtn.IsChecked == true)
            {
                ToggleProjectDropDown(false);
            }
            
        }
        #endregion

        /// <summary>
        /// Shows the raw service reply; Create and Update hide it again at the start of each
        /// submit.
        /// </summary>
        private void ShowError(string msg)
        {
            errorMessage.IsVisible = true;
            errorMessage.Text = msg;
        }
    }
}
