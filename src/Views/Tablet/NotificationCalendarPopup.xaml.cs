/*
 * Popup page built from compiled XAML that closes itself when its icon is tapped: it recolors the
 * icon, broadcasts a close message, then pops the popup stack.
 */
using MR.Gestures;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuataTix.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Essentials;
using SimpleInjector;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using Syncfusion.XForms.ComboBox;

namespace QuataTix.Views.Tablet
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationCalendarPopup : PopupPage
	{


		public NotificationCalendarPopup()
		{
			InitializeComponent();
		}
		public NotificationCalendarPopup(NotificationModel notification)
		{
			InitializeComponent();
		}

		async void xIcon_Tapped(object sender, TapEventArgs e)
		{
			xIcon.TextColor = Color.FromHex("EC0000");
			// Subscribers must register for this sender type and exact message text to receive it.
			MessagingCenter.Send<NotificationCalendarPopup>(this, "close action button menu");
			// Pops the topmost popup with animation.
			await PopupNavigation.PopAsync(true);

		}
	}
}
