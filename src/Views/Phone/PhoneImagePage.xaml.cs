/*
 * Shows one image on a phone page, loaded either from a byte array or from a URL; each constructor
 * builds the XAML content first and then sets the image's source.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using System.Runtime.CompilerServices;

namespace QuataTix.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneImagePage : ContentPage
    {
        public PhoneImagePage()
        {
            InitializeComponent();
        }

        public PhoneImagePage(byte[] receiptFile)
        {
            InitializeComponent();
            // The lambda opens a new stream over the captured array each time the image loads.
            image.Source = ImageSource.FromStream(() => new MemoryStream(receiptFile));
        }

        public PhoneImagePage(string url)
        {
            InitializeComponent();
            UriImageSource uriImageSource = new UriImageSource();
            // With caching off, each load fetches the URL again.
            uriImageSource.CachingEnabled = false;
            // Throws if the url is null or not a valid absolute URI.
            uriImageSource.Uri = new Uri(url);
            image.Source = null;
            image.Source = uriImageSource;
        }
    }
}
