/*
 * Startup page that shows the background and logo images from settings. Each time it appears, it
 * downloads from App.SyncUrl when the device is online or waits 200 ms when offline, then replaces
 * the application's main page.
 */
using TelriTix.Mobile.Common.Services.Interfaces;
using System;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Toolbox.Portable.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelriTix.Mobile.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartupPage : ContentPage
    {
        private readonly IFileDownloadService _fileDownloadService;
        private readonly ISettingsService _settingsService;

        public StartupPage()
        {
            // This must run first because it creates BackgroundImage and LogoImage, which the next
            // lines assign.
            InitializeComponent();

            _fileDownloadService = ServiceContainer.Resolve<IFileDownloadService>();
            _settingsService = ServiceContainer.Resolve<ISettingsService>();

            BackgroundImage.Source = _settingsService.BackgroundImage;
            LogoImage.Source = _settingsService.LogoImage;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (CrossConnectivity.Current.IsConnected)
            {
                await _fileDownloadService.FileDownload(App.SyncUrl);
            }
            else
            {
                await Task.Delay(200);
            }

            // This runs only after the download or delay finishes, so this page stays on screen
            // until then.
            Application.Current.MainPage = new MainPage { IsPresented = _settingsService.OpenMenuOnLaunch };
        }
    }
}
