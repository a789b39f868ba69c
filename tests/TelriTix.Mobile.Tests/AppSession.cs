using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.Connectivity;
using TelriTix.Mobile.Common.Services.Impl;
using TelriTix.Mobile.Common.Services.Interfaces;
using TelriTix.Mobile.Forms;
using TelriTix.Mobile.Forms.Views;
using TelriTix.Mobile.Host;
using Toolbox.Portable.Infrastructure;
using Xamarin.Forms;
using Xunit;

namespace TelriTix.Mobile.Tests
{
    /// <summary>
    /// a test's own phone: a fresh home folder, the stand-in sync server on a free loopback
    /// port, and the app started as the host example starts it
    /// </summary>
    public class AppSession : Sandbox
    {
        private readonly StringWriter _screen = new StringWriter();
        /// <summary>
        /// The console writer is kept so Dispose can put it back; until then Screen holds
        /// everything the app writes to Console.
        /// </summary>
        private readonly TextWriter   _console = Console.Out;

        public AppSession()
        {
            Server = SyncServer.Server.Start();
            // Every session starts online; a test that needs the app offline must set this after
            // construction.
            CrossConnectivity.Current.IsConnected = true;
            Console.SetOut(_screen);
        }

        public SyncServer.Server Server { get; }
        public App               App    { get; private set; }
        public string            Screen => _screen.ToString();

        public ISettingsService Settings => ServiceContainer.Resolve<ISettingsService>();

        public Page MainPage => Application.Current.MainPage;

        /// <summary>starts the app and waits for the page that StartupPage opens</summary>
        public T Start<T>() where T : Page
        {
            App = Program.Start(Server.SyncUrl);
            // If this page never appears within ten seconds, Until fails the test rather than
            // returning false.
            Until(() => MainPage is T);
            return (T)MainPage;
        }

        /// <summary>
        /// This asserts instead of returning a result, so a condition that never holds ends the
        /// test with "timed out".
        /// </summary>
        public void Until(Func<bool> condition) => Assert.True(Xamarin.Forms.Forms.RunUntil(condition, TimeSpan.FromSeconds(10)), "timed out");

        /// <summary>starts the app with a country and persona saved and waits for Home's first sync</summary>
        public MainPage StartSignedIn()
        {
            // The settings are written before Start so the app finds a country and persona at
            // launch; the same instance is read afterwards for DataUpdated.
            var settings = new SettingsService { Country = "United Kingdom", Persona = "Student" };
            var mainPage = Start<MainPage>();
            // Both must hold: the page stays disabled while the first sync's overlay shows, and it
            // can be enabled again before DataUpdated is set.
            Until(() => settings.DataUpdated && mainPage.IsEnabled);
            return mainPage;
        }

        public static Color Resource(string key) => (Color)Application.Current.Resources[key];

        /// <summary>the page shown in MainPage's Detail</summary>
        public T Detail<T>() where T : Page => (T)((NavigationPage)((MasterDetailPage)MainPage).Detail).CurrentPage;

        /// <summary>
        /// This walks depth first, putting the view itself before its children; only
        /// Layout&lt;View&gt; children are searched, so views inside other kinds of container are
        /// skipped.
        /// </summary>
        public static IEnumerable<T> Views<T>(View view) => (view is T found ? new[] { found } : new T[0])
            .Concat(view is Layout<View> layout ? layout.Children.SelectMany(Views<T>) : new T[0]);

        /// <summary>what each row of a list shows: the text of its last label</summary>
        public static string[] Rows(ListView list) => list.TemplatedItems.Select(cell => Views<Label>(((ViewCell)cell).View).Last().Text).ToArray();

        public override void Dispose()
        {
            Console.SetOut(_console);
            Server.Dispose();
            base.Dispose();
        }
    }
}
