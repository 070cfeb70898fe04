/*
 * Shows a popup that either creates a new project or edits an existing one, depending on which
 * constructor is used. In create mode the client is chosen from a dropdown. In edit mode the
 * fields are prefilled, and the client's name is shown as fixed text instead. Both paths validate
 * the form, send "started loading" through MessagingCenter and submit a ProjectSubmitModel through
 * ProjectsService. Only the exact reply "success" closes the popup and broadcasts a result
 * message; any other reply is shown in the error banner.
 */
using MR.Gestures;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuataTix.Helpers;
using QuataTix.Models;
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using QuataTix.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectPopupView : PopupPage
    {
        // CREATE NEW PROJECT
        public ProjectPopupView()
        {
            InitializeComponent();
            assignedTo.Text = SxAppConfig.ActiveUser.Name;
            // Passing null makes PopulateClients fill the dropdown rather than the label. The call
            // isn't awaited, so the list may arrive after the constructor returns.
            PopulateClients(null);
            completionDropdown.ComboBoxSource = ProjectsService.CompletionValues;

            createBtn.Clicked += (s, e) => CreateProject(s, e);
        }


        // EDIT PROJECT
        public ProjectPopupView(ProjectModel project)
        {
            InitializeComponent();
            title.Text = "EDIT PROJECT:" + project.ProjectId;

            createBtn.Text = "\ue802 UPDATE";
            // The client and project ids are captured from the passed project when the popup is
            // built. ClientId.Value throws if the project has no client id.
            createBtn.Clicked += (s, e) => UpdateProject(s, project.ClientId.Value, project.Id, e);
            // The client can't be changed when editing, which is why UpdateProject validates with
            // checkClient false.
            clientDropdown.IsVisible = false;
            clientText.IsVisible = true;

            projectNameEntry.Text = project.ProjectName;
            completionDropdown.ComboBoxSource = ProjectsService.CompletionValues;
            assignedTo.Text = project.AssignedToWorkerName;
            descriptionEntry.Text = project.Description;
            // Completion is selected by its string form, so an existing value appears selected
            // only if CompletionValues holds that same string.
            completionDropdown.SelectedValue = project.Completion.ToString();
            PopulateClients(project.ClientId);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        [Obsolete]
        private async void xIcon_Tapped(object sender, TapEventArgs e)
        {
            xIcon.TextColor = Color.FromHex("EC0000");

            // Listeners are told to close the action button menu before the popup is removed with
            // animation.
            MessagingCenter.Send(this, "close action button menu");
            await PopupNavigation.PopAsync(true);
        }

        // GET DATA TO SHOW TO USER

        private async void PopulateClients(int? selectedClientId)
        {
            // fill in select dropdown with clients, or show the name of the selected client
            List<ClientModel> clients = await ClientsService.GetList();

            if (selectedClientId == null)
            {
                clientDropdown.DataSource = clients;
                clientDropdown.DisplayMemberPath = "Name";
            } else
            {
                // Find returns null when no client has the given id, and reading Name then throws.
                clientText.Text = clients.Find(client => client.Id == selectedClientId).Name;
            }
        }

        // CREATE NEW PROJECT
        [Obsolete]
        private async void CreateProject(object sender, EventArgs e)
        {
            if (ValidateForm(true))
            {
                MessagingCenter.Send(this, "started loading");
                // ValidateForm(true) has already rejected a null SelectedItem, so selectedClient
                // is non-null here as long as the item is a ClientModel.
                ClientModel selectedClient = clientDropdown.SelectedItem as ClientModel;

                var response = await ProjectsService.CreateProject(new ProjectSubmitModel()
                {
                    ClientId = selectedClient.Id,
                    Name = projectNameEntry.Text,
                    Description = descriptionEntry.Text,
                    Completion = int.Parse((string)completionDropdown.SelectedValue)
                });

                // The service reply doubles as the error text: anything other than "success" is
                // passed to ShowError unchanged.
                if (response == "success")
                {
                    await PopupNavigation.PopAsync(true);
                    // The message is sent after the popup closes, so listeners react once it is
                    // gone.
                    MessagingCenter.Send(this, "new project added");
                }
                else
                {
                    ShowError(response);

                }
            }
        }

        // UPDATE PROJECT
        [Obsolete]
        private async void UpdateProject(object sender, int clientId, int projectId, EventArgs e)
        {
            if (ValidateForm(false))
            {
                // The project id is sent as the message argument, unlike the create path, which
                // sends no argument.
                MessagingCenter.Send(this, "started loading", projectId);

                string response = await ProjectsService.UpdateProject(new ProjectSubmitModel()
                {
                    Id = projectId,
                    ClientId = clientId,
                    Name = projectNameEntry.Text,
                    Description = descriptionEntry.Text,
                    Completion = int.Parse((string)completionDropdown.SelectedValue)
                });

                if (response == "success")
                {
                    
                    await PopupNavigation.PopAsync(true);
                    MessagingCenter.Send(this, "project updated", projectId);

                } else
                {
                    ShowError(response);
                }
            }
        }


        // VALIDATE
        private bool ValidateForm(bool checkClient)
        {
            bool projectNameIsInvalid = string.IsNullOrEmpty(projectNameEntry.Text);
            bool clientIdIsInvalid = clientDropdown.SelectedItem == null;
            bool completionIsInvalid = completionDropdown.SelectedValue == null;
            // In edit mode the client dropdown is hidden, so its empty selection must not fail
            // validation.
            if (!checkClient)
            {
                clientIdIsInvalid = false;
            }

            // For example, a filled name and client with no completion chosen still makes the
            // whole form invalid.
            bool isInvalid = (projectNameIsInvalid || clientIdIsInvalid || completionIsInvalid);

            if (isInvalid)
            {
                ShowError("Make sure all fields are filled out.");
            }

            // After the single banner message, each invalid field is tinted separately so the user
            // can see which one needs input.
            if (projectNameIsInvalid)
            {
                projectNameEntryLayout.ContainerBackgroundColor = Color.FromHex("FFA2A2");
            }

            if (clientIdIsInvalid)
            {
                clientDropdown.BackgroundColor = Color.FromHex("FFA2A2");
            }

            if (completionIsInvalid)
            {
                completionDropdown.BackgroundColor = Color.FromHex("FFA2A2");
            }

            return !isInvalid;
        }
        private async void ShowError(string msg)
        {
            errorMessage.Text = msg;
            errorBanner.IsVisible = true;
            // The banner is made visible first so the 500 ms fade to full opacity can be seen.
            await errorBanner.FadeTo(1, 500);
        }
    }
}
