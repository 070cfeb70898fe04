/*
 * Handles taps in the layout popup that load a saved layout, the built-in default layout or a new
 * blank one into the editor, and that store or delete a layout in the local SQLite database. Each
 * populate method sets selectedLayoutId and switchingProfiles, calls RenderLayouts and
 * ResetValues, and fills the switches and column counts. It then refreshes the labels and buttons
 * and sets switchingProfiles back to 0. Deleting a layout switches the editor to the default
 * layout, and if the deleted layout was the active one, SelectLayout saves the new id and opens
 * the main page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SQLite;
using QuataTix.Assets.UIHelpers;
using QuataTix.Helpers;
using QuataTix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Tablet
{
    public partial class LayoutsPopupView : PopupPage
    {
        #region CLICK EVENTS
        private void PopulateControls(object sender, LayoutModel layout, MR.Gestures.TapEventArgs e)
        {
            selectedLayoutId = layout.Id;
            // switchingProfiles is 1 while a saved layout fills the controls and 2 for the default
            // layout; both methods set it back to 0 as their last step.
            switchingProfiles = 1;
            RenderLayouts();
            ResetValues(sender, e);

            projectsSwitch.IsVisible = true;
            timesheetsSwitch.IsVisible = true;
            notificationsSwitch.IsVisible = true;
            calendarSwitch.IsVisible = true;
            layoutNameEntry.IsEnabled = true;
            projectsSwitch.IsOn = layout.IsProjectsEnabled;
            timesheetsSwitch.IsOn = layout.IsTimesheetsEnabled;
            notificationsSwitch.IsOn = layout.IsNotificationsEnabled;
            calendarSwitch.IsOn = layout.IsCalendarEnabled;
            layoutNameEntry.Text = layout.Name;

            // A column count is copied only for a section whose switch is on, so a disabled
            // section keeps the count ResetValues left. Every enabled section needs a non-null
            // span, because .Value on a null one throws.
            if (projectsSwitch.IsOn.Value) { projectsNumCols = layout.ProjectsColumnSpan.Value; }
            if (timesheetsSwitch.IsOn.Value) { timesheetsNumCols = layout.TimesheetsColumnSpan.Value; }
            if (notificationsSwitch.IsOn.Value) { notificationsNumCols = layout.NotificationsColumnSpan.Value; }
            if (calendarSwitch.IsOn.Value) { calendarNumCols = layout.CalendarColumnSpan.Value; }

            resetBtn.IsEnabled = true;
            resetBtn.TextColor = Color.FromHex("#0A74A5");
            deleteBtn.IsEnabled = true;
            deleteBtn.TextColor = Color.Red;

            // These refresh calls run only after every switch, name and count has been set, so
            // they read the new layout's values.
            UpdateLblVals();
            CheckNumCols();
            ToggleAllBtns();
            switchingProfiles = 0;
        }

        private void PopulateDefaultControls(object sender, MR.Gestures.TapEventArgs e)
        {
            selectedLayoutId = defaultLayoutId;
            switchingProfiles = 2;
            RenderLayouts();
            ResetValues(sender, e);

            // The default layout hides the switches so all four sections stay on, each one column
            // wide. Its name is locked, and reset and delete are greyed out because it cannot be
            // changed or removed.
            projectsSwitch.IsVisible = false;
            timesheetsSwitch.IsVisible = false;
            notificationsSwitch.IsVisible = false;
            calendarSwitch.IsVisible = false;
            projectsSwitch.IsOn = true;
            timesheetsSwitch.IsOn = true;
            notificationsSwitch.IsOn = true; 
            calendarSwitch.IsOn = true;
            layoutNameEntry.Text = "Default Layout";
            layoutNameEntry.IsEnabled = false;
            projectsNumCols = 1;
            timesheetsNumCols = 1;
            notificationsNumCols = 1;
            calendarNumCols = 1;

            resetBtn.IsEnabled = false;
            resetBtn.TextColor = Color.Gray;
            deleteBtn.IsEnabled = false;
            deleteBtn.TextColor = Color.Gray;

            UpdateLblVals();
            CheckNumCols();
            ToggleAllBtns();
            switchingProfiles = 0;
        }

        private async void SelectLayout()
        {
            // Keeps a single settings row: it inserts one when the table is empty and otherwise
            // updates the first row. selectedLayoutId must be non-null here or .Value throws.
            using (SQLiteConnection db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                db.CreateTable<AppSettingsModel>();
                if (db.Table<AppSettingsModel>().Count() == 0)
                {
                    db.Insert(new AppSettingsModel() { LayoutId = selectedLayoutId.Value });
                }
                else
                {
                    var appSettings = db.Table<AppSettingsModel>().First();
                    appSettings.LayoutId = selectedLayoutId.Value;
                    db.Update(appSettings);
                }
                db.Close();
            }

            // The push is not awaited, so the main page is pushed before the popup is closed.
            _ = Navigation.PushAsync(new TabletMainPage());
            await PopupNavigation.PopAsync();
        }

        /// <summary>
        /// The caller does not wait for this. The text is set at once and the banner appears after
        /// 1 s. It fades in over 1 s, stays for 1 s and fades out over 1 s, about 4 s in all.
        /// </summary>
        private async void ShowSuccess(string msg)
        {
            successMsg.Text = msg;
            await Task.Delay(1000);
            successBanner.IsVisible = true;
            await successBanner.FadeTo(1, 1000);
            await Task.Delay(1000);
            await successBanner.FadeTo(0, 1000);
            successBanner.IsVisible = false;
        }

        private void NewLayout(object sender, MR.Gestures.TapEventArgs e)
        {
            // ResetValues is given a placeholder sender and plain EventArgs because no real tap is
            // passed on.
            ResetValues(new object(), new EventArgs());

            layoutNameEntry.Text = "New Layout";
            layoutNameEntry.IsEnabled = true;
            deleteBtn.IsEnabled = false;
            deleteBtn.TextColor = Color.Gray;

            projectsSwitch.IsVisible = true;
            timesheetsSwitch.IsVisible = true;
            notificationsSwitch.IsVisible = true;
            calendarSwitch.IsVisible = true;
            ToggleAllBtns();

            // A frame is built for a fresh LayoutModel, styled white with black text, and added to
            // listColumn only after RenderLayouts has run.
            var newCont = new LayoutProfileFrameTemplateContainer(new LayoutModel());
            var newFrame = new LayoutProfileFrameTemplate(new LayoutModel().Name, false);
            newFrame.FrameTemplate.BackgroundColor = Color.White;
            newFrame.FrameTemplate.Margin = new Thickness(0);
            (((newFrame.FrameTemplate).Content as StackLayout).Children[0] as Label).TextColor = Color.Black;

            // Both the id and the container end up null, so the new entry is not linked to any
            // stored row.
            selectedLayoutId = 0;
            selectedLayoutContainer = null;
            selectedLayoutId = null;
            RenderLayouts();
            newCont.Children.Add(newFrame.FrameTemplate);
            listColumn.Children.Add(newCont);
        }

        private void DeleteLayout(object sender, EventArgs e)
        {
            // The id is saved before the row is deleted so it can be compared with activeLayoutId
            // afterwards.
            var deletedLayoutId = selectedLayoutContainer.Layout.Id;
            using (SQLiteConnection db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                db.Delete<LayoutModel>(selectedLayoutContainer.Layout.Id);
                // First throws if the settings table has no row.
                selectedLayoutId = db.Table<AppSettingsModel>().First().DefaultLayoutId;
                db.Close();
            }

            PopulateDefaultControls(sender, null);
            ShowSuccess("Layout deleted.");

            // the active layout is gone: the default one takes its place
            if (deletedLayoutId == activeLayoutId)
            {
                SelectLayout();
            }
        }
        #endregion
    }
}
