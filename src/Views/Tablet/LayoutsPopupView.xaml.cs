/*
 * Shows the stored layout profiles in a popup and lets the user edit one. The user picks which of
 * four components (projects, timesheets, notifications, calendar) appear and how many of four
 * columns each one spans. OnAppearing reads the active and default layout ids from the SQLite
 * settings row and then calls RenderLayouts to build the list. Switch and plus/minus handlers
 * change the per-component counts, and each handler ends in CheckNumCols. CheckNumCols recomputes
 * the total, colours the "n/4" label, and enables saving only at exactly 4 columns. SaveLayout
 * lays the enabled components out left to right, writes the row, and re-renders the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Linq.Expressions;
using TapEventArgs = MR.Gestures.TapEventArgs;

using QuataTix.Models;
using QuataTix.Assets.UIHelpers;

namespace QuataTix.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LayoutsPopupView : PopupPage
    {
        /// <summary>
        /// Cached sum of the four per-component counts. It is recomputed only by CheckNumCols, and
        /// ValidateNumColsUsed reads it, so between those calls it still holds the previous total.
        /// </summary>
        private int totalNumCols = 4;
        /// <summary>
        /// Per-component column spans: 0 means the component is switched off, and any enabled
        /// component keeps at least 1.
        /// </summary>
        private int projectsNumCols = 1;
        private int timesheetsNumCols = 1;
        private int notificationsNumCols = 1;
        private int calendarNumCols = 1;

        /// <summary>
        /// The selected layout is the one being edited, and the active layout is the one stored in
        /// settings as in use. The default id marks the built-in layout, which RenderLayouts always
        /// lists first and SaveLayout never updates.
        /// </summary>
        private int? selectedLayoutId;
        private int? activeLayoutId;
        private int? defaultLayoutId;

        /// <summary>
        /// Set on every RenderLayouts call to the selected layout's container, falling back to the
        /// default layout's container.
        /// </summary>
        private LayoutProfileFrameTemplateContainer selectedLayoutContainer;
        private LayoutModel defaultLayout;
        /// <summary>
        /// At 0 a rejected switch shows an alert, and at 2 the projects, timesheets and
        /// notifications branches of SwitchChanged skip the column limit.
        /// </summary>
        private int switchingProfiles;

        public LayoutsPopupView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Needs a settings row and a LayoutModel row matching its DefaultLayoutId, because
            // First throws when a query returns nothing.
            using (var db = new SQLite.SQLiteConnection(Helpers.SxAppConfig.DatabaseLocation))
            {
                // Selected and active start from the same stored id, so the popup opens on the
                // layout currently in use.
                selectedLayoutId = db.Table<AppSettingsModel>().First().LayoutId;
                activeLayoutId = db.Table<AppSettingsModel>().First().LayoutId;
                defaultLayoutId = db.Table<AppSettingsModel>().First().DefaultLayoutId;

                defaultLayout = db.Table<LayoutModel>().Where(x => x.Id == defaultLayoutId).First();
            }

            // Must run before the check below, because RenderLayouts is what assigns
            // selectedLayoutContainer.
            RenderLayouts();
            if (selectedLayoutContainer != null)
            {
                // For the default layout RenderLayouts already locks and fills the form, so only a
                // custom layout is scrolled into view and loaded through PopulateControls, with
                // dummy sender and event arguments standing in for a tap.
                if (selectedLayoutId != defaultLayoutId)
                {
                    // Not awaited; the scroll runs without animation while loading continues.
                    scrollView.ScrollToAsync(selectedLayoutContainer, ScrollToPosition.MakeVisible, false);
                    PopulateControls(new object(), selectedLayoutContainer.Layout, new TapEventArgs());
                }
            }
        }

        [Obsolete]
        private async void xIcon_Tapped(object sender, TapEventArgs e)
        {
            // Tints the close icon red before the popup is popped with animation.
            xIcon.TextColor = Color.FromHex("EC0000");
            await PopupNavigation.PopAsync(true);
        }

        /// <summary>
        /// Turning a switch off zeroes its count, hides its plus/minus buttons and shows "0".
        /// Turning one on sets the count to 1 only if ValidateNumColsUsed passes or
        /// switchingProfiles is 2; otherwise the switch is forced back off. Example: counts 2,1,1,0
        /// give a total of 4, so switching calendar on is rejected and calendar stays off.
        /// </summary>
        private void SwitchChanged(object sender, Syncfusion.XForms.Buttons.SwitchStateChangedEventArgs e)
        {
            var changedSwitch = sender as SfSwitch;

            if ((sender as SfSwitch).Equals(projectsSwitch))
            {
                if (projectsSwitch.IsOn == false)
                {
                    projectsNumCols = 0;
                    DisableColumn(projectsPlusBtn, projectsNumColsLbl, projectsMinusBtn);
                }
                else if (ValidateNumColsUsed() || switchingProfiles == 2)
                {
                    projectsNumCols = 1;
                    EnableColumn(projectsPlusBtn, projectsNumColsLbl, projectsMinusBtn);
                }
                else
                {
                    projectsSwitch.IsOn = false;
                }
            }
            if (changedSwitch.Equals(timesheetsSwitch))
            {
                if (timesheetsSwitch.IsOn == false)
                {
                    timesheetsNumCols = 0;
                    DisableColumn(timesheetsPlusBtn, timesheetsNumColsLbl, timesheetsMinusBtn);
                }
                else if (ValidateNumColsUsed()  || switchingProfiles == 2)
                {
                    timesheetsNumCols = 1;
                    EnableColumn(timesheetsPlusBtn, timesheetsNumColsLbl, timesheetsMinusBtn);
                }
                else
                {
                    timesheetsSwitch.IsOn = false;
                }
            }
            // Unlike the other blocks, this one also runs whenever switchingProfiles is 2,
            // whatever switch raised the event, and then applies the notifications switch's
            // current state.
            if (changedSwitch.Equals(notificationsSwitch) || switchingProfiles == 2)
            {
                if (notificationsSwitch.IsOn == false)
                {
                    notificationsNumCols = 0;
                    DisableColumn(notificationsPlusBtn, notificationsNumColsLbl, notificationsMinusBtn);
                }
                else if (ValidateNumColsUsed() || switchingProfiles == 2)
                {
                    notificationsNumCols = 1;
                    EnableColumn(notificationsPlusBtn, notificationsNumColsLbl, notificationsMinusBtn);
                }
                else
                {
                    notificationsSwitch.IsOn = false;
                }
            }
            // The calendar branch has no switchingProfiles bypass, so it is limited by
            // ValidateNumColsUsed alone.
            if (changedSwitch.Equals(calendarSwitch))
            {
                if (calendarSwitch.IsOn == false)
                {
                    calendarNumCols = 0;
                    DisableColumn(calendarPlusBtn, calendarNumColsLbl, calendarMinusBtn);
                }
                else if (ValidateNumColsUsed())
                {
                    calendarNumCols = 1;
                    EnableColumn(calendarPlusBtn, calendarNumColsLbl, calendarMinusBtn);
                }
                else
                {
                    calendarSwitch.IsOn = false;
                }
            }
            // Recomputes the total after any count change, then refreshes the label, the button
            // states and the save button.
            CheckNumCols();
        }

        /// <summary>
        /// Hides the buttons rather than disabling them and shows "0"; the caller sets the matching
        /// count field.
        /// </summary>
        private void DisableColumn(SfButton plusBtn, Label numColsLbl, SfButton minusBtn)
        {
            plusBtn.IsVisible = false;
            minusBtn.IsVisible = false;
            numColsLbl.Text = "0";
        }

        /// <summary>
        /// Resets the label to "1", which matches the caller setting the count to 1.
        /// </summary>
        private void EnableColumn(SfButton plusBtn, Label numColsLbl, SfButton minusBtn)
        {
            plusBtn.IsVisible = true;
            minusBtn.IsVisible = true;
            numColsLbl.Text = "1";
        }

        /// <summary>
        /// Plus stays enabled in green while the total is under 4. Minus is enabled in red only
        /// while this component spans more than 1 column, so minus can never take an enabled
        /// component below 1. Example: total 3 and numCols 1 give plus on and minus off.
        /// </summary>
        private void ToggleBtns(SfButton plusBtn, SfButton minusBtn, int numCols)
        {
            if (totalNumCols < 4)
            {
                plusBtn.IsEnabled = true;
                plusBtn.BackgroundColor = Color.FromHex("#39B022");
            }
            else
            {
                plusBtn.IsEnabled = false;
                plusBtn.BackgroundColor = Color.Gray;
            }
            if (numCols > 1)
            {
                minusBtn.IsEnabled = true;
                minusBtn.BackgroundColor = Color.FromHex("#D31A1A");
            }
            else
            {
                minusBtn.IsEnabled = false;
                minusBtn.BackgroundColor = Color.Gray;
            }
        }

        /// <summary>
        /// After a plus click the count is at least 2, so minus can be used at once without waiting
        /// for CheckNumCols.
        /// </summary>
        private void EnableMinusBtn(SfButton minusBtn)
        {
            minusBtn.IsEnabled = true;
            minusBtn.BackgroundColor = Color.FromHex("#D31A1A");
        }

        /// <summary>
        /// Touches only switched-on components; the buttons of switched-off ones stay hidden.
        /// </summary>
        private void ToggleAllBtns()
        {
            if (projectsSwitch.IsOn == true)
            {
                ToggleBtns(projectsPlusBtn, projectsMinusBtn, projectsNumCols);
            }
            if (timesheetsSwitch.IsOn == true)
            {
                ToggleBtns(timesheetsPlusBtn, timesheetsMinusBtn, timesheetsNumCols);
            }
            if (notificationsSwitch.IsOn == true)
            {
                ToggleBtns(notificationsPlusBtn, notificationsMinusBtn, notificationsNumCols);
            }
            if (calendarSwitch.IsOn == true)
            {
                ToggleBtns(calendarPlusBtn, calendarMinusBtn, calendarNumCols);
            }
        }

        /// <summary>
        /// Called when the total reaches 4, so no component can grow past the limit.
        /// </summary>
        private void DisableAllPlusBtns()
        {
            if (projectsSwitch.IsOn == true)
            {
                projectsPlusBtn.IsEnabled = false;
                projectsPlusBtn.BackgroundColor = Color.Gray;
            }
            if (timesheetsSwitch.IsOn == true)
            {
                timesheetsPlusBtn.IsEnabled = false;
                timesheetsPlusBtn.BackgroundColor = Color.Gray;
            }
            if (notificationsSwitch.IsOn == true)
            {
                notificationsPlusBtn.IsEnabled = false;
                notificationsPlusBtn.BackgroundColor = Color.Gray;
            }
            if (calendarSwitch.IsOn == true)
            {
                calendarPlusBtn.IsEnabled = false;
                calendarPlusBtn.BackgroundColor = Color.Gray;
            }
        }
        /// <summary>
        /// Applies to all four components regardless of switch state; ResetValues uses it after
        /// setting every count to 1.
        /// </summary>
        private void DisableAllMinusBtns()
        {
            projectsMinusBtn.IsEnabled = false;
            projectsMinusBtn.BackgroundColor = Color.Gray;
            timesheetsMinusBtn.IsEnabled = false;
            timesheetsMinusBtn.BackgroundColor = Color.Gray;
            notificationsMinusBtn.IsEnabled = false;
            notificationsMinusBtn.BackgroundColor = Color.Gray;
            calendarMinusBtn.IsEnabled = false;
            calendarMinusBtn.BackgroundColor = Color.Gray;
        }

        /// <summary>
        /// Adds one column to the matching component without checking the total. The 4-column cap
        /// holds because CheckNumCols disables every plus button once the total is 4.
        /// </summary>
        private void PlusBtnClicked(object sender, EventArgs e)
        {
            var clickedBtn = sender as SfButton;
            if ((sender as SfButton).Equals(projectsPlusBtn))
            {
                projectsNumCols++;
                EnableMinusBtn(projectsMinusBtn);
            }
            if (clickedBtn.Equals(timesheetsPlusBtn))
            {
                timesheetsNumCols++;
                EnableMinusBtn(timesheetsMinusBtn);
            }
            if (clickedBtn.Equals(notificationsPlusBtn))
            {
                notificationsNumCols++;
                EnableMinusBtn(notificationsMinusBtn);
            }
            if (clickedBtn.Equals(calendarPlusBtn))
            {
                calendarNumCols++;
                EnableMinusBtn(calendarMinusBtn);
            }
            // Labels are refreshed first, then CheckNumCols recomputes the total and button states
            // from the new count.
            UpdateLblVals();
            CheckNumCols();
        }

        /// <summary>
        /// Subtracts one column with no lower check; the count stays at 1 or more because
        /// ToggleBtns enables minus only above 1.
        /// </summary>
        private void MinusBtnClicked(object sender, EventArgs e)
        {
            var clickedBtn = sender as SfButton;
            if ((sender as SfButton).Equals(projectsMinusBtn))
            {
                projectsNumCols--;
            }
            if (clickedBtn.Equals(timesheetsMinusBtn))
            {
                timesheetsNumCols--;
            }
            if (clickedBtn.Equals(notificationsMinusBtn))
            {
                notificationsNumCols--;
            }
            if (clickedBtn.Equals(calendarMinusBtn))
            {
                calendarNumCols--;
            }
            UpdateLblVals();
            CheckNumCols();
        }

        /// <summary>
        /// Example: 2+1+0+1 shows a green "4/4", disables plus and enables save. 1+1+0+1 shows a
        /// red "3/4", re-evaluates each button and disables save.
        /// </summary>
        private void CheckNumCols()
        {
            totalNumCols = projectsNumCols + timesheetsNumCols + notificationsNumCols + calendarNumCols;
            numColsUsedVal.Text = totalNumCols.ToString() + "/4";
            if (totalNumCols == 4)
            {
                numColsUsedVal.TextColor = Color.FromHex("#39B022");
                DisableAllPlusBtns();
                ToggleSaveBtn(true);
            }
            else
            {
                numColsUsedVal.TextColor = Color.FromHex("#D31A1A");
                ToggleAllBtns();
                ToggleSaveBtn(false);
            }
        }

        /// <summary>
        /// Save is usable only when the columns are fully used; the grey styling signals the
        /// disabled state.
        /// </summary>
        private void ToggleSaveBtn(bool turnOn)
        {
            if (turnOn == true)
            {
                saveBtn.IsEnabled = true;
                saveBtn.BorderColor = Color.FromHex("#39B022");
                saveBtn.TextColor = Color.FromHex("#39B022");
            }
            else
            {
                saveBtn.IsEnabled = false;
                saveBtn.BorderColor = Color.Gray;
                saveBtn.TextColor = Color.Gray;
            }
        }

        /// <summary>
        /// Returns true while the cached total is below 4. At 4 it returns false, and it shows an
        /// alert (not awaited) only when switchingProfiles is 0.
        /// </summary>
        private bool ValidateNumColsUsed()
        {
            
            if (totalNumCols == 4)
            {
                if (switchingProfiles == 0)
                {
                    DisplayAlert("ERROR", "Maximum number of columns used. Remove a column to enable another component.", "OK");
                }
                return (false);
            }
            return (true);
        }

        private void UpdateLblVals()
        {
            projectsNumColsLbl.Text = projectsNumCols.ToString();
            timesheetsNumColsLbl.Text = timesheetsNumCols.ToString();
            notificationsNumColsLbl.Text = notificationsNumCols.ToString();
            calendarNumColsLbl.Text = calendarNumCols.ToString();
        }

        /// <summary>
        /// totalNumCols is zeroed first. If turning a switch back on raises SwitchChanged, the
        /// limit check then passes instead of rejecting at the cap.
        /// </summary>
        private void ResetValues(object sender, EventArgs e)
        {
            totalNumCols = 0;
            projectsSwitch.IsOn = true;
            timesheetsSwitch.IsOn = true;
            notificationsSwitch.IsOn = true;
            calendarSwitch.IsOn = true;
            projectsNumCols = 1;
            timesheetsNumCols = 1;
            notificationsNumCols = 1;
            calendarNumCols = 1;
            // Clears the name, so the form returns to all four components at one column each.
            layoutNameEntry.Text = "";
            UpdateLblVals();
            // Every count is 1, so no minus applies. CheckNumCols then finds 4/4, disables plus
            // and enables save.
            DisableAllMinusBtns();
            CheckNumCols();
        }

        /// <summary>
        /// Signals "layout loading" through MessagingCenter, then fills a LayoutModel. Enabled
        /// components get consecutive start columns in the fixed order projects, timesheets,
        /// notifications, calendar; disabled ones get nulls. Example: projects 2, timesheets off,
        /// notifications 1, calendar 1 give starts 0, null, 2, 3.
        /// </summary>
        private void SaveLayout(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "layout loading");
            int columnCounter = 0;
            LayoutModel layout;
            // RenderLayouts always assigns this field, so after the first render the selected row
            // is reloaded from the database. A fresh model is used only while it is still null.
            if (selectedLayoutContainer != null)
            {
                using (var db = new SQLite.SQLiteConnection(Helpers.SxAppConfig.DatabaseLocation))
                {
                    layout = db.Table<LayoutModel>().Where(x => x.Id == selectedLayoutContainer.Layout.Id).First();
                }
            }
            else
            {
                layout = new LayoutModel();
            }

            layout.Name = layoutNameEntry.Text;
            if (projectsSwitch.IsOn == true)
            {
                layout.IsProjectsEnabled = true;
                layout.ProjectsColumn = columnCounter;
                layout.ProjectsColumnSpan = projectsNumCols;
                columnCounter += projectsNumCols;
            }
            else
            {
                layout.IsProjectsEnabled = false;
                layout.ProjectsColumn = null;
                layout.ProjectsColumnSpan = null;
            }

            if (timesheetsSwitch.IsOn == true)
            {
                layout.IsTimesheetsEnabled = true;
                layout.TimesheetsColumn = columnCounter;
                layout.TimesheetsColumnSpan = timesheetsNumCols;
                columnCounter += timesheetsNumCols;
            }
            else
            {
                layout.IsTimesheetsEnabled = false;
                layout.TimesheetsColumn = null;
                layout.TimesheetsColumnSpan = null;
            }


            if (notificationsSwitch.IsOn == true)
            {
                layout.IsNotificationsEnabled = true;
                layout.NotificationsColumn = columnCounter;
                layout.NotificationsColumnSpan = notificationsNumCols;
                columnCounter += notificationsNumCols;
            } 
            else
            {
                layout.IsNotificationsEnabled = false;
                layout.NotificationsColumn = null;
                layout.NotificationsColumnSpan = null;
            }

            if (calendarSwitch.IsOn == true)
            {
                layout.IsCalendarEnabled = true;
                layout.CalendarColumn = columnCounter;
                layout.CalendarColumnSpan = calendarNumCols;
            }
            else
            {
                layout.IsCalendarEnabled = false;
                layout.CalendarColumn = null;
                layout.CalendarColumnSpan = null;
            }

            // CreateTable makes sure the table exists before writing.
            using (var db = new SQLite.SQLiteConnection(Helpers.SxAppConfig.DatabaseLocation))
            {
                db.CreateTable<LayoutModel>();

                // Without a selection the row is inserted and its id becomes the selection.
                if (selectedLayoutId == null)
                {
                    db.Insert(layout);
                    selectedLayoutId = layout.Id;
                }
                else
                {
                    // The default layout is never overwritten; saving while it is selected only
                    // keeps it selected.
                    if(selectedLayoutContainer.Layout.Id != defaultLayoutId)
                    {
                        db.Update(layout);
                        selectedLayoutId = layout.Id;
                    } else
                    {
                        selectedLayoutId = defaultLayoutId;
                    }
                    
                }
                db.Close();
            }

            // Re-renders so the list shows the new name and highlight, then reports success and
            // calls SelectLayout.
            RenderLayouts();
            ShowSuccess("Layout saved.");
            SelectLayout();
        }

        /// <summary>
        /// Rebuilds the list from scratch: the default layout first, then every other stored
        /// layout. The bool given to each template marks the active layout. The selected entry is
        /// drawn white with a black title and no margin.
        /// </summary>
        private void RenderLayouts()
        {
            listColumn.Children.Clear();

            var defaultProfileFrameContainer = new LayoutProfileFrameTemplateContainer(defaultLayout);
            LayoutProfileFrameTemplate defaultProfileFrameTemplate;

            if (activeLayoutId == defaultLayoutId)
            {
                defaultProfileFrameTemplate = new LayoutProfileFrameTemplate(defaultLayout.Name, true);
            }
            else
            {
                defaultProfileFrameTemplate = new LayoutProfileFrameTemplate(defaultLayout.Name, false);
            }

            // Selecting the default locks the editor: fixed name, reset and delete disabled,
            // switches hidden. The counts return to 1 each, but the labels are not refreshed here.
            if (selectedLayoutId == defaultLayoutId)
            {
                defaultProfileFrameTemplate.FrameTemplate.BackgroundColor = Color.White;
                defaultProfileFrameTemplate.FrameTemplate.Margin = new Thickness(0);
                ((defaultProfileFrameTemplate.FrameTemplate.Content as StackLayout).Children[0] as Label).TextColor = Color.Black;
                layoutNameEntry.Text = "Default Layout";
                layoutNameEntry.IsEnabled = false;
                resetBtn.IsEnabled = false;
                resetBtn.TextColor = Color.Gray;
                deleteBtn.IsEnabled = false;
                deleteBtn.TextColor = Color.Gray;
                projectsSwitch.IsVisible = false;
                timesheetsSwitch.IsVisible = false;
                notificationsSwitch.IsVisible = false;
                calendarSwitch.IsVisible = false;
                projectsNumCols = 1;
                timesheetsNumCols = 1;
                notificationsNumCols = 1;
                calendarNumCols = 1;
            }

            // Fallback selection, replaced in the loop below if a stored layout matches
            // selectedLayoutId.
            selectedLayoutContainer = defaultProfileFrameContainer;

            // Tapping the default entry calls PopulateDefaultControls rather than
            // PopulateControls.
            defaultProfileFrameContainer.Tapped += (s, e) =>
            {
                PopulateDefaultControls(s, e);
            };

            defaultProfileFrameContainer.Children.Add(defaultProfileFrameTemplate.FrameTemplate);
            listColumn.Children.Add(defaultProfileFrameContainer);

            var layouts = new List<LayoutModel>();

            using (var db = new SQLite.SQLiteConnection(Helpers.SxAppConfig.DatabaseLocation))
            {
                // Ensures the table exists, so a first run lists nothing instead of failing.
                db.CreateTable<LayoutModel>();
                layouts = db.Table<LayoutModel>().ToList();
            }

            foreach (LayoutModel layout in layouts)
            {
                var layoutProfileFrameContainer = new LayoutProfileFrameTemplateContainer(layout);

                // The default row is also stored in this table; it is skipped here so it is listed
                // only once.
                if (layout.Id != defaultLayoutId)
                {
                    LayoutProfileFrameTemplate layoutProfileFrameTemplate;
                    if (activeLayoutId == layout.Id)
                    {
                        layoutProfileFrameTemplate = new LayoutProfileFrameTemplate(layout.Name, true);
                    }
                    else
                    {
                        layoutProfileFrameTemplate = new LayoutProfileFrameTemplate(layout.Name, false);
                    }

                    if (layout.Id == selectedLayoutId)
                    {
                        selectedLayoutContainer = layoutProfileFrameContainer;
                        layoutProfileFrameTemplate.FrameTemplate.BackgroundColor = Color.White;
                        layoutProfileFrameTemplate.FrameTemplate.Margin = new Thickness(0);
                        ((layoutProfileFrameTemplate.FrameTemplate.Content as StackLayout).Children[0] as Label).TextColor = Color.Black;
                    }

                    layoutProfileFrameContainer.Children.Add(layoutProfileFrameTemplate.FrameTemplate);

                    // Each foreach iteration has its own layout variable, so every handler loads
                    // the layout it was built for.
                    layoutProfileFrameContainer.Tapped += (s, e) =>
                    {
                        PopulateControls(s, layout, e);
                    };

                    listColumn.Children.Add(layoutProfileFrameContainer);

                } 
            }
        }
    }
}
