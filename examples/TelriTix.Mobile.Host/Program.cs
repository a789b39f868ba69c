/*
 * Starts the app as a phone would. Start makes the calling thread the main thread with Forms.Init,
 * ensures the documents folder exists and sets App.SyncUrl. It then passes Bootstrap.Begin one
 * factory per platform service, where the logging factory registers its service in the container
 * itself, and finally builds App and loads it. Main takes the first argument as the sync URL, or
 * else keeps App.SyncUrl's current value, and then pumps the main loop without end.
 */
using System;
using TelriTix.Mobile.Common;
using TelriTix.Mobile.Common.Services.Impl;
using TelriTix.Mobile.Forms;
using Toolbox.Platform;
using Toolbox.Portable.Services;
using ToolboxLib = Toolbox.Portable.Infrastructure.ServiceContainer;

namespace TelriTix.Mobile.Host
{
    /// <summary>
    /// plays the Android head's part: registers the platform services and loads the app
    /// on the Xamarin.Forms stand-in
    /// </summary>
    public static class Program
    {
        public static App Start(string syncUrl)
        {
            // Init must run first and on this thread, because LoadApplication throws when called
            // from any thread other than the one Init ran on.
            Xamarin.Forms.Forms.Init();
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create); // a phone has its documents folder
            App.SyncUrl = syncUrl;

            Bootstrap.Begin(() => new LocationService()
                            , () => new BaseUrl()
                            , () => new AlertService()
                            , () => new LocalizeService()
                            , () => new FileZipService()
                            , () => new FileDownloadService()
                            , () => new FileStorageService()
                            , () => new LaunchAppService()
                            , () => ToolboxLib.Register<ILoggingService>(new LoggingService()));

            var app = new App();
            Xamarin.Forms.Forms.LoadApplication(app);
            return app;
        }

        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : App.SyncUrl);
            Xamarin.Forms.Forms.Run();
        }
    }
}
