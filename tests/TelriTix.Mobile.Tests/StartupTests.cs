/*
 * Tests of the startup sync. A directory named Splash.json blocks the first sync, which fails and
 * leaves SyncTime empty. Once the blocker is removed, a restart downloads the data and applies the
 * splash settings and images. A third start leaves local files and SyncTime untouched. Offline, no
 * files are written and settings shows a connection message.
 */
using System.IO;
using System.Threading.Tasks;
using Plugin.Connectivity;
using TelriTix.Mobile.Common.Services.Impl;
using TelriTix.Mobile.Common.Services.Interfaces;
using TelriTix.Mobile.Forms.Views;
using Toolbox.Portable.Infrastructure;
using Xamarin.Forms;
using Xunit;

namespace TelriTix.Mobile.Tests
{
    public class StartupTests : AppSession
    {
        [Fact]
        public void Start_SyncsAndAppliesTheSplash_FetchesAgainAfterAFailedUnzip_ThenALaterSyncGets304AndKeepsTheData()
        {
            new SettingsService().Country = "United Kingdom";
            // A directory under the file's name stops Splash.json from being written.
            var blocked = Directory.CreateDirectory(Path.Combine(SyncData, "Splash.json"));
            var mainPage = Start<MainPage>();
            Until(() => Settings.DataUpdated && mainPage.IsEnabled);
            Assert.Empty(Settings.SyncTime);
            // While blocked, a direct download also reports false.
            Assert.False(Task.Run(() => ServiceContainer.Resolve<IFileDownloadService>().FileDownload(Server.SyncUrl)).Result);
            blocked.Delete();

            mainPage = Start<MainPage>();

            // StartupPage must be logged before HomeDetailsPage.
            Assert.True(Screen.IndexOf("Page: StartupPage") < Screen.IndexOf("Page: HomeDetailsPage"));
            Assert.True(File.Exists(Path.Combine(SyncData, "Images", "campus.png")));
            Assert.Equal("uk.jpg", Settings.BackgroundImage);
            Assert.Equal("startup.png", Settings.LogoImage);
            Assert.True(Settings.OpenMenuOnBackNavigation);
            var syncTime = Settings.SyncTime;
            Assert.NotEmpty(syncTime);
            Until(() => Settings.DataUpdated && mainPage.IsEnabled);

            // A local edit that the next sync must not overwrite.
            Write("Personae.json", "[]");
            Start<MainPage>();

            Assert.Equal("[]", File.ReadAllText(Path.Combine(SyncData, "Personae.json")));
            // The unchanged SyncTime shows the third start stored no new data.
            Assert.Equal(syncTime, Settings.SyncTime);
        }

        [Fact]
        public void Start_Offline_SkipsTheDownloadAndStillOpensMainPage()
        {
            CrossConnectivity.Current.IsConnected = false;

            var mainPage = Start<MainPage>();

            // No files are written while offline.
            Assert.Empty(Directory.GetFiles(SyncData));
            Assert.Empty(Settings.SyncTime);
            var settingsPage = Detail<SettingsPage>();
            Assert.Equal("No Connection!", settingsPage.FindByName<Label>("ProgressLabel").Text);
        }
    }
}
