/*
 * Event handlers for the phone main page: they rebuild the sidebar list of stored user
 * environments and react to taps and long presses on project, notification, time sheet and expense
 * tiles. They also drive the floating action menu and submit time sheets or expense reports for
 * approval. Long-press handlers store the pressed item in one of three private fields and reveal
 * an action overlay. The overlay's buttons later read those fields, and BackgroundTapped hides
 * whichever overlay is visible. Most tap handlers show the loading indicator, tint the tile, await
 * a page push and then restore the tile. Submission results are reported through banners that fade
 * in and out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SQLite;

using Xamarin.Forms;

using Xamanimation.Helpers;

using Rg.Plugins.Popup.Services;

using QuataTix.ViewModels;
using QuataTix.Models.TimeSheets;
using QuataTix.Services;
using QuataTix.Models;
using QuataTix.Models.Helpers;

namespace QuataTix.Views.Phone
{
    public partial class PhoneMainPage : ContentPage
    {
        /// <summary>
        /// Set by ProjectLongPressing and read by OpenTimeSheetRecordFormFromProject; it stays null
        /// until a project tile has been long-pressed.
        /// </summary>
        private ProjectModel _longPressedProject;
        /// <summary>
        /// Set by TimeSheetSummaryLongPressing only for open time sheets;
        /// SubmitTimeSheetsForApproval reads its Date.
        /// </summary>
        private TimeSheetListModel _longPressedTimeSheet;
        /// <summary>
        /// Set by ExpenseReportLongPressing only for open reports; SubmitExpenseForApproval reads
        /// its ReportId.
        /// </summary>
        private ExpenseReportModel _longPressedExpense;

        /// <summary>
        /// Rebuilds the sidebar from scratch, so repeated calls do not duplicate tiles. Every
        /// UserModel row is read from the local SQLite database, and the connection is closed
        /// before any UI is built. Each row gets a container holding a frame template, marked
        /// active and/or expired. The tap handler is chosen once here, so a token that expires
        /// while the sidebar is shown keeps its navigate handler until this method runs again.
        /// </summary>
        public void RenderSidebarEnvironments()
        {
            envContainer.Children.Clear();

            SQLiteConnection db = new SQLiteConnection(Helpers.SxAppConfig.DatabaseLocation);
            List<UserModel> userModels = db.Table<UserModel>().ToList();
            db.Close();

            for (int i = 0; i < userModels.Count(); i++)
            {
                // Only the date parts are compared, so a token expiring at 23:00 today already
                // counts as expired, while one expiring tomorrow at 00:01 does not.
                bool isTokenExpired = userModels[i].TokenExpirationDate.Date <= DateTime.Now.Date;
                // A row is the active one only when both email and environment match the shared
                // ActiveUser. The same email in two environments yields two tiles, and at most the
                // matching one is marked active.
                bool isActive = ((userModels[i].Email == Helpers.SxAppConfig.ActiveUser.Email) && (userModels[i].Environment == Helpers.SxAppConfig.ActiveUser.Environment));

                Assets.UIHelpers.EnvironmentFrameTemplateContainer environmentFrameContainer = new Assets.UIHelpers.EnvironmentFrameTemplateContainer(userModels[i]);
                Assets.UIHelpers.EnvironmentFrameTemplate environmentFrameTemplate = new Assets.UIHelpers.EnvironmentFrameTemplate(userModels[i], isActive, isTokenExpired, false);

                environmentFrameContainer.Children.Add(environmentFrameTemplate.FrameTemplate);

                if (isTokenExpired)
                {
                    // Expired environments open the login page for that user instead of switching
                    // to it.
                    environmentFrameContainer.Tapped += (s, e) => ReAuthenticate(s, e);
                }
                else
                {
                    environmentFrameContainer.Tapped += (s, e) => NavigateToEnvironment(s, e); 
                }

                envContainer.Children.Add(environmentFrameContainer);
            }
        }

        /// <summary>
        /// Switches the app to the tapped environment by replacing the shared static ActiveUser,
        /// then pushes a fresh PhoneMainPage. Anything that reads ActiveUser afterwards, including
        /// the isActive check above, sees the new user.
        /// </summary>
        public async void NavigateToEnvironment(object sender, MR.Gestures.TapEventArgs e)
        {
            // The as-cast gives null for any other sender, and the next line would then throw. The
            // handler relies on being wired only to EnvironmentFrameTemplateContainer, as
            // RenderSidebarEnvironments does.
            Assets.UIHelpers.EnvironmentFrameTemplateContainer container = sender as Assets.UIHelpers.EnvironmentFrameTemplateContainer;

            (container.Children[0] as Frame).Content.BackgroundColor = Color.FromHex("#474747");

            Helpers.SxAppConfig.ActiveUser = container.User;

            await Navigation.PushAsync(new PhoneMainPage());
        }

        /// <summary>
        /// Opens LoginPage with the stored UserModel of the tapped environment rather than an empty
        /// login form.
        /// </summary>
        public async void ReAuthenticate(object sender, MR.Gestures.TapEventArgs e)
        {
            Assets.UIHelpers.EnvironmentFrameTemplateContainer container = sender as Assets.UIHelpers.EnvironmentFrameTemplateContainer;

            UserModel user = container.User;

            await Navigation.PushAsync(new LoginPage(user));
        }

        /// <summary>
        /// Tints the tapped StackLayout and pushes a LoginPage with no user. The push is not
        /// awaited, so the handler returns at once.
        /// </summary>
        public void LogOutClicked(object sender, MR.Gestures.TapEventArgs e)
        {
            (sender as MR.Gestures.StackLayout).BackgroundColor = Color.FromHex("#494949");
            Navigation.PushAsync(new LoginPage());
        }

        /// <summary>
        /// Plays a sound, then records in the local database that the project was opened. It looks
        /// up the acknowledgement by ProjectId and either inserts a new row or refreshes
        /// AcknowledgedOn, so this path keeps one row per project. It then tints the grid, opens
        /// the project form and restores the grid to the project's priority colour.
        /// </summary>
        private async void ProjectTapped(object sender, MR.Gestures.TapEventArgs e)
        {
            PlayNotificationSound();

            loading.IsVisible = true;

            Assets.UIHelpers.ProjectGridTemplateContainer container = sender as Assets.UIHelpers.ProjectGridTemplateContainer;

            using (var db = new SQLiteConnection(Helpers.SxAppConfig.DatabaseLocation))
            {
                // The table is created on demand so that the query below also works on first use;
                // sqlite-net leaves an existing table and its rows untouched.
                db.CreateTable<ProjectAcknowledgementModel>();

                ProjectAcknowledgementModel acknowledgement = db.Table<ProjectAcknowledgementModel>().Where(x => x.ProjectId == container.Project.ProjectId).FirstOrDefault();

                if (acknowledgement == null)
                {
                    acknowledgement = new ProjectAcknowledgementModel();
                    acknowledgement.ProjectId = container.Project.ProjectId;
                    acknowledgement.AcknowledgedOn = DateTime.Now;
                    db.Insert(acknowledgement);
                }
                else
                {
                    acknowledgement.AcknowledgedOn = DateTime.Now;
                    db.Update(acknowledgement);
                }

                db.Close();
            }

            Grid grid = (container.Children[0] as Grid);

            grid.BackgroundColor = Color.FromHex("939393");

            // PushAsync completes once the new page has been shown, not when it is closed. The
            // colour restore and the hidden loading indicator therefore happen right after
            // navigation.
            await Navigation.PushAsync(new PhoneProjectFormPage(container.Project));

            grid.BackgroundColor = Color.FromHex(container.Project.PriorityColor);

            loading.IsVisible = false;
        }

        /// <summary>
        /// One tap handler serves two gestures, split by the first touch's X position. A touch
        /// within 30 units of the tile's left edge toggles the acknowledged state in place. Any
        /// other touch, or a tap with no touch data, marks the notification acknowledged and opens
        /// NotificationPage. The current state is read from the indicator's colour, not from the
        /// model. Bold labels show unacknowledged notifications. Any exception inside is caught and
        /// ignored.
        /// </summary>
        private async void NotificationTapped(object sender, MR.Gestures.TapEventArgs e)
        {
            try
            {
                Assets.UIHelpers.NotificationGridTemplateContainer container = sender as Assets.UIHelpers.NotificationGridTemplateContainer;

                NotificationModel notification = container.Notification;

                Grid template = (Grid)container.Children[0];

                BoxView isAcknowledgedIndicator = (BoxView)template.Children[0];

                notification.IsAcknowledged = true;

                var touched = e.Touches;

                // Example: a touch at X = 12 toggles the state; a touch at X = 200 opens the
                // notification page.
                if (touched != null && touched.Length > 0 && touched[0].X < 30)
                {
                    // Color.ToHex returns an alpha-prefixed string, so the colour set below as
                    // "#b0a2d2" reads back as "#FFB0A2D2". Lowercasing makes this comparison
                    // detect the acknowledged colour.
                    if (isAcknowledgedIndicator.BackgroundColor.ToHex().ToLower() == "#ffb0a2d2")
                    {
                        // un-acknowledge the notification
                        if (container.Size == "small")
                        {
                            // "small" tiles have one label to restyle; other sizes also have a
                            // label inside their first StackLayout.
                            template.GetChildren<Label>().First()
                                .FontAttributes = FontAttributes.Bold;
                        }
                        else
                        {
                            template.GetChildren<Label>().First()
                                .FontAttributes = FontAttributes.Bold;

                            template.GetChildren<StackLayout>().First().GetChildren<Label>().First()
                                .FontAttributes = FontAttributes.Bold;
                        }
                        isAcknowledgedIndicator.BackgroundColor = Color.FromHex("#513E81");

                        Services.NotificationsService.SubmitAcknowledgement(notification, false, 2);

                        container.Notification.IsAcknowledged = false;
                    }
                    else
                    {
                        // acknowledge the notification
                        if (container.Size == "small")
                        {
                            template.GetChildren<Label>().First()
                                .FontAttributes = FontAttributes.None;
                        }
                        else
                        {
                            template.GetChildren<Label>().First()
                                .FontAttributes = FontAttributes.None;

                            template.GetChildren<StackLayout>().First().GetChildren<Label>().First()
                                .FontAttributes = FontAttributes.None;
                        }
                        isAcknowledgedIndicator.BackgroundColor = Color.FromHex("#b0a2d2");

                        Services.NotificationsService.SubmitAcknowledgement(notification, true, 2);

                        container.Notification.IsAcknowledged = true; ;
                    }
                }
                else
                {
                    loading.IsVisible = true;

                    // In this branch only small tiles have their label un-bolded; larger tiles
                    // keep their label weights.
                    if (container.Size == "small")
                    {
                        template.GetChildren<Label>().First()
                            .FontAttributes = FontAttributes.None;
                    }
                    isAcknowledgedIndicator.BackgroundColor = Color.FromHex("#b0a2d2");

                    Services.NotificationsService.SubmitAcknowledgement(notification, true, 2);

                    container.Notification.IsAcknowledged = true;

                    selectedNotification = container;

                    await Navigation.PushAsync(new NotificationPage(notification));

                    loading.IsVisible = false;
                }
            }
            catch(Exception ex) { }
        }

        /// <summary>
        /// Remembers the pressed project for the add-to-time-sheets action. It titles the overlay
        /// with the project ID, shows the dimmed background and that action, and hides the floating
        /// button until BackgroundTapped restores it.
        /// </summary>
        private void ProjectLongPressing(object sender, MR.Gestures.LongPressEventArgs e)
        {
            Assets.UIHelpers.ProjectGridTemplateContainer container = sender as Assets.UIHelpers.ProjectGridTemplateContainer;

            _longPressedProject = container.Project;

            projectActionTitle.Text = $"PROJECT:{_longPressedProject.ProjectId}";

            fabBg.IsVisible = true;
            floatingActionBtn.IsVisible = false;
            projectActionTitle.IsVisible = true;
            addProjectToTimeSheetsLbl.IsVisible = true;
            addProjectToTimeSheetsBtn.IsVisible = true;
        }

        /// <summary>
        /// A record is editable only when the view model's SelectedTimeSheetType is exactly "open"
        /// (case-sensitive). The tile is tinted while the record form opens and then reset from the
        /// app resource "timeSheetRecordTileColor".
        /// </summary>
        private async void TimeSheetRecordTapped(object sender, MR.Gestures.TapEventArgs e)
        {
            loading.IsVisible = true;

            Assets.UIHelpers.TimeSheetRecordGridTemplateContainer tsrTemplateContainer = sender as Assets.UIHelpers.TimeSheetRecordGridTemplateContainer;

            Boolean isEditable;

            if (_viewModel.SelectedTimeSheetType == "open")
            {
                isEditable = true;
            }
            else
            {
                isEditable = false;
            }

            tsrTemplateContainer.BackgroundColor = Color.FromHex("A3CBAE");

            await Navigation.PushAsync(new PhoneTimeSheetRecordFormPage(tsrTemplateContainer.TimeSheetRecord, tsrTemplateContainer.Date, isEditable));

            tsrTemplateContainer.BackgroundColor = (Color)Application.Current.Resources["timeSheetRecordTileColor"];

            loading.IsVisible = false;
        }

        /// <summary>
        /// Fetches the check-in/out data for the sheet's date before navigating, so the loading
        /// indicator also covers that service call. It uses the same "open" editability rule as
        /// record tiles.
        /// </summary>
        private async void TimeSheetSummaryTapped(object sender, MR.Gestures.TapEventArgs e)
        {
            loading.IsVisible = true;

            TImeSheetCheckInOutReadModel checkInOut = await TimeSheetsService.GetCheckInOut((sender as Assets.UIHelpers.TimeSheetSummaryGridTemplateContainer).TimeSheet.Date);

            Boolean isEditable;

            if (_viewModel.SelectedTimeSheetType == "open")
            {
                isEditable = true;
            }
            else
            {
                isEditable = false;
            }

            Assets.UIHelpers.TimeSheetSummaryGridTemplateContainer tssTemplateContainer = sender as Assets.UIHelpers.TimeSheetSummaryGridTemplateContainer;

            tssTemplateContainer.BackgroundColor = Color.FromHex("#1A3921");

            await Navigation.PushAsync(new PhoneTimeSheetSummaryFormPage(tssTemplateContainer.TimeSheet, isEditable, checkInOut));

            tssTemplateContainer.BackgroundColor = (Color)Application.Current.Resources["timeSheetTileColor"];

            loading.IsVisible = false;
        }

        /// <summary>
        /// Long presses do nothing unless open time sheets are listed. The week shown runs Sunday
        /// to Saturday, because DayOfWeek counts Sunday as 0. Example: for a Wednesday (DayOfWeek
        /// 3) the start is three days earlier, a Sunday, and the end is six days after that, a
        /// Saturday. Month names follow the current culture and are upper-cased.
        /// </summary>
        private void TimeSheetSummaryLongPressing(object sender, MR.Gestures.LongPressEventArgs e)
        {
            if (_viewModel.SelectedTimeSheetType == "open")
            {
                Assets.UIHelpers.TimeSheetSummaryGridTemplateContainer container = sender as Assets.UIHelpers.TimeSheetSummaryGridTemplateContainer;

                _longPressedTimeSheet = container.TimeSheet;

                var wkDate = _longPressedTimeSheet.Date;
                var wkStartDate = wkDate.AddDays(0 - (int)(wkDate.DayOfWeek));
                var wkEndDate = wkStartDate.AddDays(6);

                timeSheetSummaryActionTitle.Text = "TIME SHEETS (WEEK " + _longPressedTimeSheet.WeekNumber + "):";
                timeSheetSummaryActionTitleDateRange.Text = wkStartDate.ToString("MMM dd, yyyy").ToUpper() + " to " + wkEndDate.ToString("MMM dd, yyyy").ToUpper();

                fabBg.IsVisible = true;
                floatingActionBtn.IsVisible = false;
                timeSheetSummaryActionTitle.IsVisible = true;
                timeSheetSummaryActionTitleDateRange.IsVisible = true;
                submitTimeSheetsBtn.IsVisible = true;
                submitTimeSheetsLbl.IsVisible = true;
            }
        }

        /// <summary>
        /// Checks the project, time sheet and expense overlays in that order and closes only the
        /// first visible one, restoring the floating button. When no overlay is visible it toggles
        /// the action menu instead, opening it if closed and closing it if open. The submit
        /// handlers also call this to dismiss their overlay before the request.
        /// </summary>
        private void BackgroundTapped(object sender, MR.Gestures.TapEventArgs e)
        {
            if (projectActionTitle.IsVisible == true)
            {
                fabBg.IsVisible = false;
                floatingActionBtn.IsVisible = true;
                projectActionTitle.IsVisible = false;
                addProjectToTimeSheetsLbl.IsVisible = false;
                addProjectToTimeSheetsBtn.IsVisible = false;
            }
            else if (timeSheetSummaryActionTitle.IsVisible == true)
            {
                fabBg.IsVisible = false;
                floatingActionBtn.IsVisible = true;
                timeSheetSummaryActionTitle.IsVisible = false;
                timeSheetSummaryActionTitleDateRange.IsVisible = false;
                submitTimeSheetsBtn.IsVisible = false;
                submitTimeSheetsLbl.IsVisible = false;
            }
            else if (expensesActionTitle.IsVisible == true)
            {
                fabBg.IsVisible = false;
                floatingActionBtn.IsVisible = true;
                expensesActionTitle.IsVisible = false;
                submitExpenseBtn.IsVisible = false;
                submitExpensesLbl.IsVisible = false;
            }
            else
            { 
                ToggleActionMenu(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Opening rotates the button to 405 degrees, one full turn plus 45, and slides each
        /// enabled action up. The offset starts at 20; each enabled entry adds 60 for its label and
        /// 15 more for its button. With all three enabled the positions are: record 80/95, time
        /// sheet 155/170, expense 230/245, project 305/320. If time sheets are disabled, the
        /// expense label sits at 80. Slides are not awaited and run together.
        /// </summary>
        private async void ToggleActionMenu(object sender, EventArgs e)
        {
            fabBg.IsVisible = !fabBg.IsVisible;

            if (fabBg.IsVisible)
            {
                floatingActionBtn.HasShadow = false;

                await floatingActionBtn.RotateTo(405, 300);

                int i = 20;

                if (layoutModel.IsTimesheetsEnabled)
                {
                    createNewTimeSheetRecordBtn.IsVisible = true;
                    createNewTimeSheetRecordLbl.IsVisible = true;
                    i += 60;
                    createNewTimeSheetRecordLbl.TranslateTo(0, -i, 200);
                    i += 15;
                    createNewTimeSheetRecordBtn.TranslateTo(0, -i, 200);

                    createNewTimeSheetBtn.IsVisible = true;
                    createNewTimeSheetLbl.IsVisible = true;
                    i += 60;
                    createNewTimeSheetLbl.TranslateTo(0, -i, 200);
                    i += 15;
                    createNewTimeSheetBtn.TranslateTo(0, -i, 200);
                }

                // The expense actions are shown under the calendar flag, not a separate expenses
                // flag.
                if (layoutModel.IsCalendarEnabled)
                {
                    createNewExpenseBtn.IsVisible = true;
                    createNewExpenseLbl.IsVisible = true;
                    i += 60;
                    createNewExpenseLbl.TranslateTo(0, -i, 200);
                    i += 15;
                    createNewExpenseBtn.TranslateTo(0, -i, 200);
                }

                if (layoutModel.IsProjectsEnabled)
                {
                    createNewProjectBtn.IsVisible = true;
                    createNewProjectLbl.IsVisible = true;
                    i += 60;
                    createNewProjectLbl.TranslateTo(0, -i, 200);
                    i += 15;
                    createNewProjectBtn.TranslateTo(0, -i, 200);
                }
            }
            else
            {
                // All buttons and labels slide back over the same 200 ms. Awaiting only the last
                // one is enough to wait for the whole animation before hiding them.
                createNewTimeSheetRecordBtn.TranslateTo(0, 0, 200);
                createNewTimeSheetBtn.TranslateTo(0,0,200);
                createNewProjectBtn.TranslateTo(0, 0, 200);
                createNewExpenseBtn.TranslateTo(0, 0, 200);

                createNewTimeSheetRecordLbl.TranslateTo(0, 0, 200);
                createNewProjectLbl.TranslateTo(0, 0, 200);
                createNewTimeSheetLbl.TranslateTo(0, 0, 200);

                await createNewExpenseLbl.TranslateTo(0, 0, 200);

                createNewProjectBtn.IsVisible = false;
                createNewProjectLbl.IsVisible = false;
                createNewTimeSheetBtn.IsVisible = false;
                createNewTimeSheetLbl.IsVisible = false;
                createNewTimeSheetRecordBtn.IsVisible = false;
                createNewTimeSheetRecordLbl.IsVisible = false;
                createNewExpenseBtn.IsVisible = false;
                createNewExpenseLbl.IsVisible = false;

                await floatingActionBtn.RotateTo(0, 300);
            }
        }

        /// <summary>
        /// Asks the service for today's time sheet with the filter today=true. If it gets any, it
        /// opens the first one with its check-in/out data and the "open" editability rule;
        /// otherwise it opens an empty summary form. The button tint is reset on both the normal
        /// and the exception path, and a failure shows the error banner.
        /// </summary>
        private async void OpenTimeSheetSummaryForm(object sender, EventArgs e)
        {
            try
            { 
                loading.IsVisible = true;

                createNewTimeSheetBtn.BackgroundColor = Color.FromHex("#153E1F");

                List<TimeSheetListModel> timeSheets = await TimeSheetsService.Read(new ReadModel()
                {
                    Filters = new List<FilterModel>()
                    {
                        new FilterModel()
                        {
                            Name = "today",
                            Values = new string[] { "true" }
                        }
                    }
                });

                if(timeSheets != null && timeSheets.Count() > 0)
                {
                    TimeSheetListModel timeSheet = timeSheets[0];

                    TImeSheetCheckInOutReadModel checkInOut = await TimeSheetsService.GetCheckInOut(timeSheet.Date);

                    Boolean isEditable;

                    if (_viewModel.SelectedTimeSheetType == "open")
                    {
                        isEditable = true;
                    }
                    else
                    {
                        isEditable = false;
                    }

                    await Navigation.PushAsync(new PhoneTimeSheetSummaryFormPage(timeSheet, isEditable, checkInOut));
                }
                else
                {
                    await Navigation.PushAsync(new PhoneTimeSheetSummaryFormPage());
                }

                createNewTimeSheetBtn.BackgroundColor = Color.FromHex("#226C35");

                loading.IsVisible = false;
            }
            catch(Exception ex)
            {
                createNewTimeSheetBtn.BackgroundColor = Color.FromHex("#226C35");
                loading.IsVisible = false;
                ShowError("Something went wrong...");
            }
        }

        /// <summary>
        /// Opens an empty time sheet record form, tinting its menu button while the page is pushed.
        /// </summary>
        private async void OpenTimeSheetRecordForm(object sender, EventArgs e)
        {
            loading.IsVisible = true;

            createNewTimeSheetRecordBtn.BackgroundColor = Color.FromHex("#20933E");

            await Navigation.PushAsync(new PhoneTimeSheetRecordFormPage());

            createNewTimeSheetRecordBtn.BackgroundColor = Color.FromHex("#2BC653");

            loading.IsVisible = false;
        }

        /// <summary>
        /// Opens a record form prefilled with the long-pressed project and the current time. A
        /// prior ProjectLongPressing must have set _longPressedProject. The project overlay is not
        /// closed here.
        /// </summary>
        private async void OpenTimeSheetRecordFormFromProject(object sender, EventArgs e)
        {
            loading.IsVisible = true;

            addProjectToTimeSheetsBtn.BackgroundColor = Color.FromHex("#20933E");

            await Navigation.PushAsync(new PhoneTimeSheetRecordFormPage(_longPressedProject,DateTime.Now));

            addProjectToTimeSheetsBtn.BackgroundColor = Color.FromHex("#2BC653");

            loading.IsVisible = false;
        }

        /// <summary>
        /// Opens an empty project form, tinting its menu button while the page is pushed.
        /// </summary>
        private async void OpenProjectForm(object sender, EventArgs e)
        {
            loading.IsVisible = true;

            createNewProjectBtn.BackgroundColor = Color.FromHex("#900000");

            await Navigation.PushAsync(new PhoneProjectFormPage());

            createNewProjectBtn.BackgroundColor = Color.FromHex("#DE0000");

            loading.IsVisible = false;
        }

        /// <summary>
        /// Opens an empty expense form.
        /// </summary>
        private async void OpenExpenseForm(object sender, EventArgs e)
        {
            loading.IsVisible = true;

            createNewExpenseBtn.BackgroundColor = Color.FromHex("#4578CF");

            await Navigation.PushAsync(new PhoneExpenseFormPage());

            createNewExpenseBtn.BackgroundColor = Color.FromHex("#4578CF");

            loading.IsVisible = false;
        }

        /// <summary>
        /// An expense entry is editable only when SelectedExpensesType is exactly "open".
        /// </summary>
        private async void ExpenseEntryTapped(object sender, MR.Gestures.TapEventArgs e)
        {
            loading.IsVisible = true;

            Assets.UIHelpers.ExpenseEntryGridTemplateContainer container = sender as Assets.UIHelpers.ExpenseEntryGridTemplateContainer;

            Boolean isEditable;

            if (_viewModel.SelectedExpensesType == "open")
            {
                isEditable = true;
            }
            else
            {
                isEditable = false;
            }

            await Navigation.PushAsync(new PhoneExpenseFormPage(container.ExpenseEntry,isEditable));

            loading.IsVisible = false;
        }

        /// <summary>
        /// Long presses do nothing unless open expense reports are listed. It stores the report for
        /// submission and titles the overlay with its ReportId, prefixed "ER-".
        /// </summary>
        private async void ExpenseReportLongPressing(object sender, MR.Gestures.LongPressEventArgs e)
        {
            if (_viewModel.SelectedExpensesType == "open")
            { 
                Assets.UIHelpers.ExpenseReportGridTemplateContainer container = sender as Assets.UIHelpers.ExpenseReportGridTemplateContainer;

                _longPressedExpense = container.ExpenseReport;

                expensesActionTitle.Text = $"EXPENSE REPORT ER-{_longPressedExpense.ReportId.ToString()}";

                fabBg.IsVisible = true;
                expensesActionTitle.IsVisible = true;
                floatingActionBtn.IsVisible = false;
                submitExpenseBtn.IsVisible = true;
                submitExpensesLbl.IsVisible = true;
            }
        }

        /// <summary>
        /// The date is read before BackgroundTapped closes the overlay. The service result is
        /// converted to text, and only the exact string "success" counts as success; any other text
        /// is shown as the error message. On success, subscribers to "read time sheets" are sent
        /// default(DateTime), which is DateTime.MinValue.
        /// </summary>
        private async void SubmitTimeSheetsForApproval(object sender, EventArgs e)
        {
            DateTime date = _longPressedTimeSheet.Date;

            BackgroundTapped(sender, new MR.Gestures.TapEventArgs());

            string result = (await TimeSheetsService.SubmitForApproval(date)).ToString();

            if (result == "success")
            {
                ShowSuccess("Successfully submitted time sheets.");
                MessagingCenter.Send<PhoneMainPage, DateTime>(this, "read time sheets", new DateTime());
            }
            else
            {
                ShowError(result);
            }
        }

        /// <summary>
        /// Relies on _longPressedExpense having been set by a long press on an open report. Success
        /// is announced to subscribers of "expense submitted for approval" with no payload; any
        /// other result text is shown as the error.
        /// </summary>
        private async void SubmitExpenseForApproval(object sender, EventArgs e)
        {
            BackgroundTapped(sender, new MR.Gestures.TapEventArgs());

            string result = (await ExpensesService.SubmitExpenseForApproval(_longPressedExpense.ReportId)).ToString();

            if (result == "success")
            {
                ShowSuccess("Successfully submitted expense.");
                MessagingCenter.Send<PhoneMainPage>(this, "expense submitted for approval");
            }
            else
            {
                ShowError(result);
            }
        }

        /// <summary>
        /// Runs about four seconds: it waits 1 s, fades the banner in over 1 s, holds it for 1 s,
        /// fades it out over 1 s, then hides it. As async void it is not awaited by callers.
        /// Overlapping calls share one banner, so a later message overwrites the text of an earlier
        /// one.
        /// </summary>
        private async void ShowSuccess(string msg)
        {
            successMsg.Text = msg;

            await Task.Delay(1000);

            successBanner.IsVisible = true;

            await successBanner.FadeTo(1, 1000);

            await Task.Delay(1000);

            await successBanner.FadeTo(0, 1000); ;

            successBanner.IsVisible = false;
        }

        /// <summary>
        /// Same timing and sharing rules as ShowSuccess, using the error banner. It displays either
        /// a service's result text or a fixed generic message.
        /// </summary>
        private async void ShowError(string msg)
        {
            errorMsg.Text = msg;

            await Task.Delay(1000);

            errorBanner.IsVisible = true;

            await errorBanner.FadeTo(1, 1000);

            await Task.Delay(1000);

            await errorBanner.FadeTo(0, 1000); ;

            errorBanner.IsVisible = false;
        }
    }
}
