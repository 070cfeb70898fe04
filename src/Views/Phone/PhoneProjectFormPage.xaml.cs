/*
 * Collects a project's name, client, completion value and description on a phone page and submits
 * them to ProjectsService, either as a new project or as an edit of an existing one. The
 * parameterless constructor sets up creation, with the client picked from a dropdown. The
 * constructor taking a ProjectModel prefills the fields, hides the client picker, shows the
 * client's name as text instead, and wires the button to an update carrying the project's client,
 * id, enabled flag and assigned worker. Both paths run ValidateForm and build a
 * ProjectSubmitModel. A "success" reply pops the page and broadcasts MessagingCenter notices; any
 * other reply is shown as an error.
 */
using System;
using MR.Gestures;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneProjectFormPage : Xamarin.Forms.ContentPage
    {
        public PhoneProjectFormPage()
        {
            InitializeComponent();
            assignedTo.Text = SxAppConfig.ActiveUser.Name;
            // PopulateClients is async void, so the constructor returns before the client list has
            // loaded and the dropdown fills in later.
            PopulateClients();
            completionDropdown.ComboBoxSource = ProjectsService.CompletionValues;
            createBtn.Clicked += (s, e) => CreateProject(s, e);
        }

        public PhoneProjectFormPage(ProjectModel project)
        {
            InitializeComponent();
            title.Text = "EDIT PROJECT:" + project.ProjectId;
            createBtn.Text = "\ue802 UPDATE";
            // The lambda captures project, so these values are read when the button is clicked;
            // ClientId.Value throws if ClientId is null at that point.
            createBtn.Clicked += (s, e) => UpdateProject(s, project.ClientId.Value,
                project.Id, project.Enabled, project.AssignedToWorkerId, e);

            clientDropdownInput.IsVisible = false;
            clientText.IsVisible = true;
            projectNameEntry.Text = project.ProjectName;
            completionDropdown.ComboBoxSource = ProjectsService.CompletionValues;
            assignedTo.Text = project.AssignedToWorkerName;
            descriptionEntry.Text = project.Description;
            // Completion is stored as a string because both submit methods turn it back into a
            // number with int.Parse, so 50 becomes "50" and then 50 again.
            completionDropdown.SelectedValue = project.Completion.ToString();
            // Passing a client id switches PopulateClients into its read-only display mode rather
            // than filling the dropdown.
            PopulateClients(selectedClientId: project.ClientId);
        }

        private async void xIcon_Tapped(object sender, TapEventArgs e)
        {
            xIcon.TextColor = Color.FromHex("EC0000");
            MessagingCenter.Send(this, "close action button menu");
            await Navigation.PopAsync();
        }

        private async void PopulateClients(int? selectedClientId = null)
        {
            var clients = await ClientsService.GetList();
            // A null id means create mode, where the user must pick a client and the label shows a
            // red required marker.
            if (selectedClientId == null)
            {
                clientDropdown.DataSource = clients;
                clientDropdown.DisplayMemberPath = "Name";
                clientTextRed.Text = "*";
                clientTextRed.TextColor = Color.Red;
                clientTextRed.FontAttributes = FontAttributes.None;
                clientTextRed.FontSize = 16;
                clientStackLayout.HeightRequest = 90;
            }
            else
            {
                // Find returns null if no loaded client has this id, and reading .Name would then
                // throw.
                clientTextRed.Text = " " + clients.Find(c => c.Id == selectedClientId).Name;
                clientTextRed.TextColor = Color.Black;
                clientTextRed.FontAttributes = FontAttributes.Bold;
                clientTextRed.FontSize = 20;
                clientStackLayout.HeightRequest = 40;
            }
        }

        [Obsolete]
        private async void CreateProject(object sender, System.EventArgs e)
        {
            if (ValidateForm())
            {
                var selectedClient = clientDropdown.SelectedItem as ClientModel;
                var projectModel = new ProjectSubmitModel
                {
                    ClientId = selectedClient.Id,
                    Name = projectNameEntry.Text,
                    Description = descriptionEntry.Text,
                    Completion = int.Parse((string) completionDropdown.SelectedValue)
                };
                var response = await ProjectsService.CreateProject(projectModel);
                // Only the exact string "success" counts as success; any other reply is treated as
                // an error message and shown as is.
                if (response == "success")
                {
                    await Navigation.PopAsync();
                    // These notices are sent only after PopAsync has completed.
                    MessagingCenter.Send(this, "new project added");
                    MessagingCenter.Send(this, "close action button menu");
                }
                else
                {
                    ShowError(response);
                }
            }
        }

        [Obsolete]
        private async void UpdateProject(object sender, int clientId, int projectId, int enabled, int assignedToWorkerId,
            EventArgs e)
        {
            // In edit mode the client dropdown is hidden and has no selection, so checking it
            // would always fail validation.
            bool checkClient = false;
            if (ValidateForm(checkClient))
            {
                var projectModel = new ProjectSubmitModel
                {
                    Id = projectId,
                    ClientId = clientId,
                    Name = projectNameEntry.Text,
                    Description = descriptionEntry.Text,
                    Completion = int.Parse((string) completionDropdown.SelectedValue),
                    Enabled = enabled,
                    AssignedToWorkerId = assignedToWorkerId
                };
                var response = await ProjectsService.UpdateProject(projectModel);
                if (response == "success")
                {
                    await Navigation.PopAsync();
                    MessagingCenter.Send(this, "project updated", projectId);
                    MessagingCenter.Send(this, "close action button menu");
                }
                else
                {
                    ShowError(response);
                }
            }
        }

        /// <summary>
        /// All three checks run before anything is returned, so every missing field gets its error
        /// marker at once. HasError is only ever set here and never cleared, so a field flagged on
        /// one attempt stays flagged after it is filled in.
        /// </summary>
        private bool ValidateForm(bool checkClient = true)
        {
            bool projectNameEmpty = string.IsNullOrEmpty(projectNameEntry.Text);
            bool clientEmpty = clientDropdown.SelectedItem == null;
            bool completionEmpty = completionDropdown.SelectedValue == null;
            if (!checkClient)
            {
                clientEmpty = false;
            }

            if (projectNameEmpty || clientEmpty || completionEmpty)
            {
                if (projectNameEmpty)
                {
                    projectNameEntryLayout.HasError = true;
                    projectNameEntryLayout.ErrorText = "Project is required";
                }

                if (clientEmpty)
                {
                    clientDropdownInput.HasError = true;
                    clientDropdownInput.ErrorText = "Client is required";
                }

                if (completionEmpty)
                {
                    completionDropdownInput.HasError = true;
                    completionDropdownInput.ErrorText = "Completion is required";
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// The text is shown as received from the service, with no formatting.
        /// </summary>
        private void ShowError(string msg)
        {
            errorMessage.IsVisible = true;
            errorMessage.Text = msg;
        }
    }
}
