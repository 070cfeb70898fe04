/*
 * Drives the sign-in screen, which switches between three panels on one page by toggling each
 * container's IsVisible: a list of saved environments read from the local SQLite user table, a
 * login form, and a password reset form. Each saved user becomes a tappable card. A card with an
 * unexpired token sets SxAppConfig.ActiveUser and opens the tablet or phone main page, while an
 * expired one opens a second LoginPage prefilled for reconnecting. Login and reset both check
 * their fields locally, then call Authentication and accept only the exact string "success". Each
 * time the page appears it rebuilds the list and asks the server whether a newer app version
 * exists.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using SQLite;

using QuataTix.Models;
using QuataTix.Helpers;
using QuataTix.Services;
using QuataTix.ViewModels;
using QuataTix.Services.Auth;
using QuataTix.Views.Tablet;
using QuataTix.Assets.UIHelpers;

namespace QuataTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private bool debug;
        private string PackageName = "obrolor.obrolormobile";

        /// <summary>
        /// Builds the page for normal entry, with the LoginViewModel from the app's container as
        /// binding context.
        /// </summary>
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = App.Container.GetInstance<LoginViewModel>();
            debug = Constants.IsDebug();
            // Tablets get larger fonts and a wider gap under the logo; the logo width is 250 in
            // both branches.
            if (SxAppConfig.IsTablet())
            {
                signUpBtn.FontSize = 16;
                newConnectionBtn.FontSize = 18;
                envEditBtn.FontSize = 18;
                forgotPWBtn.FontSize = 15;
                backBtn.FontSize = 18;
                logoContainer.WidthRequest = 250;
                logoContainer.Margin = new Thickness(0, 0, 0, 10);

            }
            else
            {
                signUpBtn.FontSize = 13;
                newConnectionBtn.FontSize = 13;
                envEditBtn.FontSize = 13;
                forgotPWBtn.FontSize = 13;
                backBtn.FontSize = 13;
                logoContainer.WidthRequest = 250;
                logoContainer.Margin = new Thickness(0, 0, 0, 5);
            }
        }

        /// <summary>
        /// Reconnect mode, opened by ReAuthenticate for an expired environment: environment and
        /// email are filled in so only the password is needed. Unlike the parameterless
        /// constructor, it sets no binding context or font sizes.
        /// </summary>
        public LoginPage(UserModel user)
        {
            InitializeComponent();
            ShowError("Session expired. Please log in again.");

            // Showing the form here matters later: RenderEnvironments sets the list's visibility
            // to the opposite of the form's, so the saved list stays hidden in this mode.
            envContentContainer.IsVisible = false;
            formContainer.IsVisible = true;
            envEntry.Text = user.Environment;
            emailEntry.Text = user.Email;
            // The RECONNECT label stays until ShowForm sets it back to CONNECT.
            loginBtn.Text = "RECONNECT";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var appVersion = AppInfo.VersionString;
            // The footer is written only when a version string is available; the year comes from
            // the device clock each time the page appears.
            if (appVersion != null)
            {
                string year = DateTime.Now.Year.ToString();
                yearVersion.Text = string.Format("©2017-{0}, {1}", year, appVersion);
            }

            loginSxLogo.Source = ImageSource.FromResource("QuataTix.Assets.Images.sx_logo.png");
            RenderEnvironments(false);

            // Star widths split the row 1:2:1, so on a tablet 800 units wide the centre column
            // gets 400 and each side column 200.
            if (SxAppConfig.IsTablet())
            {
                // gridCol1.Width is the spacing on the left
                gridCol1.Width = new GridLength(1, GridUnitType.Star);
                // gridCol2.Width is the width of the stack with the logo, login, and resetpw  
                gridCol2.Width = new GridLength(2, GridUnitType.Star);
                gridCol3.Width = new GridLength(1, GridUnitType.Star);
            }


            // Not awaited, so the page finishes appearing while the version request runs; because
            // OnAppearing runs on every return to this page, the check and its prompt can repeat.
            CheckUpdate();
        }

        /* BUTTON LISTENERS */

        private async void LogIn(object sender, EventArgs e)
        {
            try
            {
                errorMsg.IsVisible = false;
                // Every field is checked before returning, so all empty fields are flagged at once
                // rather than only the first.
                bool tenant = string.IsNullOrEmpty(envEntry.Text);
                bool email = string.IsNullOrEmpty(emailEntry.Text);
                bool password = string.IsNullOrEmpty(passwordEntry.Text);

                if (email || password || tenant)
                {
                    if (tenant)
                    {
                        envEntryLayout.HasError = true;
                        envEntryLayout.ErrorText = "Invalid Environment";
                    }

                    if (email)
                    {
                        emailEntryLayout.HasError = true;
                        emailEntryLayout.ErrorText = "Invalid Email";
                    }

                    if (password)
                    {
                        passwordEntryLayout.HasError = true;
                        passwordEntryLayout.ErrorText = "Invalid Password";
                    }
                    return;
                }

                loginLoading.IsVisible = true;
                // Only the exact string "success" counts; any other returned text is treated as
                // rejected credentials.
                string result = await Authentication.Authenticate(envEntry.Text, emailEntry.Text, passwordEntry.Text);

                if (result == "success")
                {
                    // PushAsync places the main page on top of the navigation stack, so this login
                    // page stays beneath it.
                    if (SxAppConfig.IsTablet())
                    {
                        await Navigation.PushAsync(new TabletMainPage());
                    }
                    else
                    {
                        await Navigation.PushAsync(new Views.Phone.PhoneMainPage());
                    }
                }
                else
                {
                    loginLoading.IsVisible = false;
                    // All three fields are marked, but environment and email get empty error text,
                    // so they are only highlighted and the single message appears under the
                    // password.
                    envEntryLayout.HasError = true;
                    envEntryLayout.ErrorText = "";
                    emailEntryLayout.HasError = true;
                    emailEntryLayout.ErrorText = "";
                    passwordEntryLayout.HasError = true;
                    passwordEntryLayout.ErrorText = "Invalid credentials";

                }
            }
            catch (Exception)
            {
                // Any exception from authentication or navigation ends here and is reported under
                // the email field with a generic message.
                loginLoading.IsVisible = false;
                emailEntryLayout.HasError = true;
                emailEntryLayout.ErrorText = "Something went wrong...";
            }


        }

        /// <summary>
        /// Works like LogIn but on the reset panel's own entries and layouts; a successful request
        /// returns the user to the login form.
        /// </summary>
        private async void Reset(object sender, EventArgs e)
        {
            errorMsg.IsVisible = false;

            bool tenant = string.IsNullOrEmpty(envEntryReset.Text);
            bool email = string.IsNullOrEmpty(emailEntryReset.Text);
            
            if (email || tenant)
            {
                if(tenant)
                {
                    tenantReset.HasError = true;
                    tenantReset.ErrorText = "Invalid Environment";
                }

                if(email)
                {
                    emailReset.HasError = true;
                    emailReset.ErrorText = "Invalid Email";
                }

                return;
            }

            resetLoading.IsVisible = true;
            // As with login, only the literal "success" is treated as success.
            string result = await Authentication.Reset(envEntryReset.Text, emailEntryReset.Text);

            if(result == "success") {
                resetLoading.IsVisible = false;
                formContainer.IsVisible = true;
                resetContainer.IsVisible = false;
                return;
            }
            resetLoading.IsVisible = false;
            // The environment field is highlighted with empty text so that the one message appears
            // under the email field.
            tenantReset.ErrorText = "";
            tenantReset.HasError = true;
            emailReset.HasError = true;
            emailReset.ErrorText = "Something went wrong...";
        }

        /// <summary>
        /// Rebuilds the saved-environment cards from the database on every call, discarding the old
        /// cards and their tap handlers; editEnabled is passed to each EnvironmentDeletableLayout.
        /// </summary>
        private void RenderEnvironments(bool editEnabled)
        {
            // Clearing the spinner also releases the tap guard in NavigateToEnvironment, so the
            // cards can be tapped again once the list is rebuilt.
            envLoading.IsRunning = false;
            SQLiteConnection activeDatabaseConnection = new SQLiteConnection(SxAppConfig.DatabaseLocation, true);
            TableQuery<UserModel> Users = activeDatabaseConnection.Table<UserModel>();
            // CreateTable makes sure the UserModel table exists before it is read.
            activeDatabaseConnection.CreateTable<UserModel>();
            List<UserModel> users = new List<UserModel>();

            // With no saved users the page falls back to the bare login form, hides the edit and
            // back buttons, and shows the empty-list label.
            if (Users == null || Users.Count() == 0)
            {
                envContentContainer.IsVisible = false;
                formContainer.IsVisible = true;
                envEditBtn.IsVisible = false;
                noEnvLbl.IsVisible = true;
                backBtn.IsVisible = false;
            }
            else
            {   
                users = activeDatabaseConnection.Table<UserModel>().ToList(); //Added to List to avoid Errors when the Database data changes
                // The list is shown only when the form is hidden, so a page already showing the
                // form, as in reconnect mode, keeps showing it.
                envContentContainer.IsVisible = !formContainer.IsVisible;
                envEditBtn.IsVisible = true;
                noEnvLbl.IsVisible = false;
            }
            // The connection is closed before the cards are built, so the loop works only from the
            // users list copied above.
            activeDatabaseConnection.Close();
            envContent.Children.Clear();

            for (int i = 0; i < users.Count(); i++)
            {
                // Only the date parts are compared, and with <=, so a token whose expiration falls
                // on today's date is already treated as expired, whatever its time of day.
                bool expired = users[i].TokenExpirationDate.Date <= DateTime.Now.Date;
                EnvironmentFrameTemplateContainer environmentLayout = new EnvironmentFrameTemplateContainer(users[i]);
                EnvironmentFrameTemplate environmentFrame = new EnvironmentFrameTemplate(users[i], false, expired, true);
                EnvironmentDeletableLayout layout = new EnvironmentDeletableLayout(environmentLayout, users[i].Email, editEnabled);
                // Copying the user into a local gives each delete handler its own user instead of
                // one shared through the loop index.
                var user = users[i];
                layout.DeleteIcon.Tapped += (s, e) => DeleteEnvironment(s, user, e);
                environmentLayout.Children.Add(environmentFrame.FrameTemplate);
                // The tap action is fixed when the card is built: expired cards reconnect, the
                // others navigate.
                if(expired)
                    environmentLayout.Tapped += (s, e) => ReAuthenticate(s, e);
                else
                    environmentLayout.Tapped += (s, e) => NavigateToEnvironment(s, e);
                envContent.Children.Add(layout.DeletableLayout);
            }
        }

        private async void NavigateToEnvironment(object sender, MR.Gestures.TapEventArgs e)
        {
            try
            {
                // envLoading.IsRunning doubles as a guard, so a second tap during navigation is
                // ignored. It is cleared by the null-frame path, by the catch, or when
                // RenderEnvironments runs again.
                if (envLoading.IsRunning)
                    return;
                envLoading.IsRunning = true;

                EnvironmentFrameTemplateContainer frame = sender as EnvironmentFrameTemplateContainer;
                // The first child is the frame template added in RenderEnvironments; if it is not
                // a Frame, the guard is released and the tap does nothing.
                Frame userFrame = frame.Children[0] as Frame;
                if (userFrame == null)
                {
                    envLoading.IsRunning = false;
                    return;
                }
                // The grey fill marks the tapped card and goes away when RenderEnvironments
                // rebuilds the cards.
                userFrame.Content.BackgroundColor = Color.FromHex("#CECECE");
                // ActiveUser is assigned before the main page is created.
                SxAppConfig.ActiveUser = frame.User;

                if (SxAppConfig.IsTablet())
                {
                    await Navigation.PushAsync(new TabletMainPage());
                }
                else
                {
                    await Navigation.PushAsync(new Views.Phone.PhoneMainPage());
                }
            }
            catch (Exception)
            {
                envLoading.IsRunning = false;
            }
            
        }

        private async void ReAuthenticate(object sender, MR.Gestures.TapEventArgs e)
        {
            // The card's User, set when RenderEnvironments built it, supplies the environment and
            // email for the prefilled form.
            UserModel user = (sender as EnvironmentFrameTemplateContainer).User;
            await Navigation.PushAsync(new LoginPage(user));
        }

        public async void DeleteEnvironment(object sender, UserModel user, MR.Gestures.TapEventArgs e)
        {
            bool answer = await DisplayAlert("Remove Environment", "Are you sure you want to remove the environment belonging to " + user.Email + "?", "Remove", "Cancel");

            if(answer)
            {
                SQLiteConnection activeDatabaseConnection = new SQLiteConnection(SxAppConfig.DatabaseLocation, true);
                // The row is looked up again by email and environment and deleted by the primary
                // key of what was found; if nothing matches, the connection is closed and nothing
                // changes.
                UserModel dbuser = activeDatabaseConnection.Table<UserModel>().Where(u => ((u.Email == user.Email) && (u.Environment == user.Environment))).FirstOrDefault();
                if (dbuser == null)
                {
                    activeDatabaseConnection.Close();
                    return;
                }
                activeDatabaseConnection.Delete<UserModel>(dbuser.Id);
                activeDatabaseConnection.Close();
                
                // Rebuilding in non-edit mode and setting the button back to EDIT keep the button
                // label and the list's mode in step after a deletion.
                RenderEnvironments(false);
                envEditBtn.Text = "EDIT";
            }
        }

        private void EnableEnvironmentEdit(object sender, EventArgs e)
        {
            // The button label is the only record of edit mode: EDIT means editing is currently
            // off.
            if(envEditBtn.Text == "EDIT")
            {
                envEditBtn.Text = "CANCEL";
                RenderEnvironments(true);
            }
            else
            {
                envEditBtn.Text = "EDIT";
                RenderEnvironments(false);
            }
        }

        private void ShowError(string msg) {
            errorMsg.Text = msg;
            errorMsg.IsVisible = true;
        }

        /// <summary>
        /// Prepares a fresh login, clearing reconnect mode's prefilled fields and its RECONNECT
        /// label.
        /// </summary>
        private void ShowForm(object sender, EventArgs e)
        {
            formTitle.Text = "Log In";
            errorMsg.IsVisible = false;
            errorMsg.Text = "";
            envEntry.Text = "";
            emailEntry.Text = "";
            passwordEntry.Text = "";
            loginBtn.Text = "CONNECT";

            formContainer.IsVisible = true;
            envContentContainer.IsVisible = false;
            resetContainer.IsVisible = false;
        }

        private void ShowEnvironments(object sender, EventArgs e)
        {
            envContentContainer.IsVisible = true;
            formContainer.IsVisible = false;
        }

        private void ForgotPW(object sender, EventArgs e)
        {
            formContainer.IsVisible = false;
            resetContainer.IsVisible = true;
        }

        private void SignUp(object sender, EventArgs e)
        {
            // The link handlers start Browser.OpenAsync without awaiting it, so each handler
            // returns at once.
            Xamarin.Essentials.Browser.OpenAsync("https://www.vendor.example/try/", BrowserLaunchMode.SystemPreferred);
        }
        private void TermsOfUse(object sender, EventArgs e)
        {
            Xamarin.Essentials.Browser.OpenAsync("https://www.vendor.example/terms-of-service/", BrowserLaunchMode.SystemPreferred);
        }

        private void PrivacyPolicy(object sender, EventArgs e)
        {
            Xamarin.Essentials.Browser.OpenAsync("https://www.vendor.example/privacy-policy/", BrowserLaunchMode.SystemPreferred);
        }

        private void UpdateApp(object sender, EventArgs e)
        {
            // Platforms other than iOS and Android open nothing.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Xamarin.Essentials.Browser.OpenAsync("https://apps.apple.com/ca/app/obrolor-app/idAPPLE_APP_ID?platform=iphone", BrowserLaunchMode.SystemPreferred);
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                Xamarin.Essentials.Browser.OpenAsync("https://play.google.com/store/apps/details?id=obrolor.obrolormobile", BrowserLaunchMode.SystemPreferred);
            }
        }

        private async void CheckUpdate()
        {
            // Compares the installed version with the one the server reports for this platform and
            // offers the store page when they differ.
            String currentVersion = VersionTracking.CurrentVersion;
            VersionReadModel response = await Authentication.GetVersion();

            // Both platform versions must be present even though only one is compared; a null
            // anywhere skips the check without notice.
            if (currentVersion != null && response != null && response.MobileVersionAndroid != null && response.MobileVersionIos != null)
            {
                // The Android store link is the default. iOS replaces it, and any other platform
                // passes both checks and is offered this link.
                string redirectUrl = "https://play.google.com/store/apps/details?id=obrolor.obrolormobile";

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // The comparison is plain string equality, so any difference, including a
                    // server value older than the installed one, brings up the prompt.
                    if(currentVersion == response.MobileVersionIos)
                            return;
                    redirectUrl = "https://apps.apple.com/ca/app/obrolor-app/idAPPLE_APP_ID?platform=iphone";
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    if(currentVersion == response.MobileVersionAndroid)
                            return;
                }

            
                bool answer = await DisplayAlert("New Update", "There is a new version of the ObroLor App available. Download it now?", "Yes", "No");

                if (answer)
                {
                    Xamarin.Essentials.Browser.OpenAsync(redirectUrl, BrowserLaunchMode.SystemPreferred);
                }
            }
        }
    }
}
