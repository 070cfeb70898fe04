/*
 * Handles taps on the tablet main page's three filter-tab columns: time sheets, notifications and
 * expenses. Each handler casts the tapped view to a stack layout and compares it with each of its
 * column's three tabs. For the tab that matches, it copies the option at the same position in a
 * view-model list into the matching selected property and paints that tab's border and label with
 * the accent resource. The other tabs get the background color and a light grey label.
 * Notifications and expenses go through Update methods that take the tab directly, while time
 * sheets does the work inline.
 */
using System;
using Xamarin.Forms;
using MR.Gestures;
using QuataTix.ViewModels.Tablet;
using Xamarin.Essentials;
using Syncfusion.SfCalendar.XForms;
using System.Windows.Input;
using Syncfusion.XForms.TextInputLayout;

namespace QuataTix.Views.Tablet
{
    public partial class TabletMainPage : Xamarin.Forms.ContentPage
    {   
        /* TimeSheet Event Handling */
        private void TimeSheetTabTapped(object sender, TapEventArgs e)
        {
            // The `as` cast gives null if the sender is not an MR.Gestures stack layout, and the
            // first Equals call then throws, so only those tabs should raise this handler.
            Xamarin.Forms.StackLayout selectedTab = sender as MR.Gestures.StackLayout;
            // Both colors are read again on every tap from the application resources. The cast
            // only works if each key exists and holds a Color.
            Color bgColor = (Color)Application.Current.Resources["loginBgColor"];
            Color selectedColor = (Color)Application.Current.Resources["obrolorSecondaryColor"];

            // Open
            if (selectedTab.Equals(timeSheetsOpenTab))
            {
                // The tab positions map to the list positions 0, 1 and 2, so TimeSheetTypeOptions
                // needs at least three entries in that order. For example, tapping the submitted
                // tab stores entry 1 and greys the open and closed tabs.
                _viewModel.SelectedTimeSheetType = _viewModel.TimeSheetTypeOptions[0];
                timeSheetsOpenTabBorder.BackgroundColor = selectedColor;
                timeSheetsOpenTabLbl.TextColor = selectedColor;
            }
            else
            {
                timeSheetsOpenTabBorder.BackgroundColor = bgColor;
                // The unselected label grey is a fixed hex value, unlike the border, which takes
                // its color from a resource.
                timeSheetsOpenTabLbl.TextColor = Color.FromHex("#DBDBDB");
            }

            // Submitted
            if (selectedTab.Equals(timeSheetsSubmittedTab))
            {
                _viewModel.SelectedTimeSheetType = _viewModel.TimeSheetTypeOptions[1];
                timeSheetsSubmittedTabBorder.BackgroundColor = selectedColor;
                timeSheetsSubmittedTabLbl.TextColor = selectedColor;
            }
            else
            {
                timeSheetsSubmittedTabBorder.BackgroundColor = bgColor;
                timeSheetsSubmittedTabLbl.TextColor = Color.FromHex("#DBDBDB");
            }

            // Closed
            if (selectedTab.Equals(timeSheetsClosedTab))
            {
                _viewModel.SelectedTimeSheetType = _viewModel.TimeSheetTypeOptions[2];
                timeSheetsClosedTabBorder.BackgroundColor = selectedColor;
                timeSheetsClosedTabLbl.TextColor = selectedColor;
            }
            else
            {
                timeSheetsClosedTabBorder.BackgroundColor = bgColor;
                timeSheetsClosedTabLbl.TextColor = Color.FromHex("#DBDBDB");
            }
        }

        /* Notification Event Handling */
        private void NotificationsTabTapped(object sender, TapEventArgs e)
        {            
            Xamarin.Forms.StackLayout selectedTab = sender as MR.Gestures.StackLayout;
            UpdateNotificationsColumn(selectedTab);
        }

        /// <summary>
        /// The three checks are separate ifs, so only the tab that matches is highlighted. If a
        /// layout is passed that is none of these tabs, all three turn grey, the calendar is hidden
        /// and the filter keeps its earlier value.
        /// </summary>
        private void UpdateNotificationsColumn(Xamarin.Forms.StackLayout tab)
        {
            Color bgColor = (Color)Application.Current.Resources["loginBgColor"];
            Color selectedColor = (Color)Application.Current.Resources["obrolorSecondaryColor"];

            // All
            if (tab.Equals(notificationsAllTab))
            {
                // NotificationFilterOptions also needs at least three entries, ordered as all, new
                // and date.
                _viewModel.SelectedNotificationFilter = _viewModel.NotificationFilterOptions[0];
                notificationsAllTabBorder.BackgroundColor = selectedColor;
                notificationsAllTabLbl.TextColor = selectedColor;

            }
            else
            {
                notificationsAllTabBorder.BackgroundColor = bgColor;
                notificationsAllTabLbl.TextColor = Color.FromHex("#DBDBDB");
            }

            // New
            if (tab.Equals(notificationsNewTab))
            {
                _viewModel.SelectedNotificationFilter = _viewModel.NotificationFilterOptions[1];
                notificationsNewTabBorder.BackgroundColor = selectedColor;
                notificationsNewTabLbl.TextColor = selectedColor;
            }
            else
            {
                notificationsNewTabBorder.BackgroundColor = bgColor;
                notificationsNewTabLbl.TextColor = Color.FromHex("#DBDBDB");
            }

            // Date
            if (tab.Equals(notificationsDateTab))
            {
                _viewModel.SelectedNotificationFilter = _viewModel.NotificationFilterOptions[2];
                notificationsDateTabBorder.BackgroundColor = selectedColor;
                notificationsDateTabLbl.TextColor = selectedColor;

                // The notification calendar shows only while the date filter is active. Every
                // other choice hides it again.
                notifcalendar.IsVisible = true;
            }
            else
            {
                notificationsDateTabBorder.BackgroundColor = bgColor;
                notificationsDateTabLbl.TextColor = Color.FromHex("#DBDBDB");

                notifcalendar.IsVisible = false;
            }
        }

        /* Expenses Event Handling */
        private void ExpensesTabTapped(object sender, TapEventArgs e)
        {
            Xamarin.Forms.StackLayout selectedTab = sender as MR.Gestures.StackLayout;
            UpdateExpensesColumn(selectedTab);
        }

        /// <summary>
        /// This mirrors UpdateNotificationsColumn for the expense tabs, with no extra view to show
        /// or hide.
        /// </summary>
        private void UpdateExpensesColumn(Xamarin.Forms.StackLayout tab)
        {
            Color bgColor = (Color)Application.Current.Resources["loginBgColor"];
            Color selectedColor = (Color)Application.Current.Resources["obrolorSecondaryColor"];

            // Open
            if (tab.Equals(expensesOpenTab))
            {
                // Entries 0, 1 and 2 of ExpenseTypeOptions go with the open, submitted and closed
                // tabs, so the list needs at least three entries.
                _viewModel.SelectedExpenseType = _viewModel.ExpenseTypeOptions[0];
                expensesOpenTabBorder.BackgroundColor = selectedColor;
                expensesOpenTabLbl.TextColor = selectedColor;
            }
            else
            {
                expensesOpenTabBorder.BackgroundColor = bgColor;
                expensesOpenTabLbl.TextColor = Color.FromHex("#DBDBDB");
            }

            // Submitted
            if (tab.Equals(expensesSubmittedTab))
            {
                _viewModel.SelectedExpenseType = _viewModel.ExpenseTypeOptions[1];
                expensesSubmittedTabBorder.BackgroundColor = selectedColor;
                expensesSubmittedTabLbl.TextColor = selectedColor;
            }
            else
            {
                expensesSubmittedTabBorder.BackgroundColor = bgColor;
                expensesSubmittedTabLbl.TextColor = Color.FromHex("#DBDBDB");
            }

            // Closed
            if (tab.Equals(expensesClosedTab))
            {
                // The last match wins only in the sense that each tab writes its own entry.
                // Because a single layout can equal only one tab, the property is set at most once
                // per call.
                _viewModel.SelectedExpenseType = _viewModel.ExpenseTypeOptions[2];
                expensesClosedTabBorder.BackgroundColor = selectedColor;
                expensesClosedTabLbl.TextColor = selectedColor;
            }
            else
            {
                expensesClosedTabBorder.BackgroundColor = bgColor;
                expensesClosedTabLbl.TextColor = Color.FromHex("#DBDBDB");
            }
        }
    }
}
