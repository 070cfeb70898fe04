/*
 * Tablet popup counterpart of the phone notification page, with the same fields and time format;
 * closing and mark-unread both remove it from the Rg.Plugins.Popup stack with animation.
 */
using MR.Gestures;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuataTix.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Tablet
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationsPopupView : PopupPage
	{
		public NotificationsPopupView(NotificationModel notification)
		{
			InitializeComponent();
			title.Text = notification.EventName;
			subject.Text = notification.Subject;
			sentBy.Text = notification.SentBy;
			createdAt.Text = notification.CreatedAt.ToString("MMM dd, yyyy h:mm tt").ToUpper();
			message.Text = notification.Message;
		}

		async void xIcon_Tapped(object sender, TapEventArgs e)
		{
			xIcon.TextColor = Color.FromHex("EC0000");
			await PopupNavigation.PopAsync(true);
		}

		async void MarkUnreadClicked(object sender, EventArgs e)
		{
			// The sender type is NotificationsPopupView, so only subscribers registered for this
			// type receive the message, not those registered for NotificationPage.
			MessagingCenter.Send<NotificationsPopupView>(this, "mark unread");
			await PopupNavigation.PopAsync(true);
		}
	}
}
