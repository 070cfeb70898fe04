/*
 * Shows one notification's event name, subject, sender, creation time and message on a phone page.
 * The close icon and the mark-unread button both pop the page, and mark-unread first broadcasts
 * "mark unread" through MessagingCenter.
 */
using System;
using MR.Gestures;
using QuataTix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : Xamarin.Forms.ContentPage
    {
        public NotificationPage(NotificationModel notification)
        {
            InitializeComponent();
            title.Text = notification.EventName;
            subject.Text = notification.Subject;
            sentBy.Text = notification.SentBy;
            createdAt.Text = notification.CreatedAt.ToString("MMM dd, yyyy h:mm tt").ToUpper();
            message.Text = notification.Message;
        }

        private async void xIcon_Tapped(object sender, TapEventArgs e)
        {
            xIcon.TextColor = Color.FromHex("EC0000");
            await Navigation.PopAsync();
        }

        private async void MarkUnreadClicked(object sender, EventArgs e)
        {
            // The message carries only this page as sender, with no notification, and reaches only
            // subscribers registered for NotificationPage.
            MessagingCenter.Send<NotificationPage>(this, "mark unread");
            await Navigation.PopAsync();
        }
    }
}
