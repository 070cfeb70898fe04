/*
 * Sets up the app on start: a new SimpleInjector container is stored in the static Container
 * property with three singleton services and a transient LoginViewModel, SxAppConfig gets the
 * database path and device type, and a NavigationPage on LoginPage becomes the main page.
 */
using System;
using System.IO;
using SimpleInjector;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuataTix.Helpers;
using QuataTix.Services;
using QuataTix.ViewModels;
using QuataTix.Views;

namespace QuataTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static Container Container { get; private set; }

        public App()
        {
            InitializeComponent();

            Container = new Container();
            Container.RegisterSingleton<ILocationPermission, LocationPermission>();
            Container.RegisterSingleton<ILocationService, LocationService>();
            Container.RegisterSingleton<IBackgroundWorker, BackgroundWorker>();
            Container.Register<LoginViewModel>();

            // SpecialFolderOption.Create makes the folder if it is missing, so the database path
            // is inside a directory that exists.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            SxAppConfig.DatabaseLocation = Path.Combine(folder, "QuataTix.db3");
            SxAppConfig.SetDeviceType();

            MainPage = new NavigationPage(new LoginPage());
        }
    }
}
