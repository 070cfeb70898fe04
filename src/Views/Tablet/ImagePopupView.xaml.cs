using MR.Gestures;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Tablet
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImagePopupView : PopupPage
	{
		public ImagePopupView()
		{
			InitializeComponent();
		}
		private async void xIcon_Tapped(object sender, TapEventArgs e)
		{
			// Marks the icon red before the message is sent and the popup is popped with
			// animation.
			xIcon.TextColor = Color.FromHex("EC0000");
			MessagingCenter.Send<ImagePopupView>(this, "close action button menu");
			await PopupNavigation.PopAsync(true);
		}

		public ImagePopupView(byte[] receiptFile)
		{
			InitializeComponent();
			// The lambda builds a new MemoryStream whenever the image opens the source, so the
			// same byte array can be read again on each load.
			image.Source= ImageSource.FromStream(() => new MemoryStream(receiptFile));
		}

		public ImagePopupView(string url)
		{
			InitializeComponent();
			// With caching off, the image is fetched from the URL each time it loads; new Uri
			// throws if url is null or not a valid absolute address.
			UriImageSource uriImageSource = new UriImageSource
			{
				CachingEnabled = false,
				Uri = new Uri(url)
			};
			image.Source = null;
			image.Source= uriImageSource;
		}
	}
}
