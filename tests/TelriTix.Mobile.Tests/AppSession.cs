using System;
using System.IO;
using System.Linq;
using Plugin.Connectivity;
using TelriTix.Mobile.Common.Services.Interfaces;
using TelriTix.Mobile.Forms;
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
        private readonly TextWriter   _console = Console.Out;

        public AppSession()
        {
            Server = SyncServer.Server.Start();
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
            Until(() => MainPage is T);
            return (T)MainPage;
        }

        public void Until(Func<bool> condition) => Assert.True(Xamarin.Forms.Forms.RunUntil(condition, TimeSpan.FromSeconds(10)), "timed out");

        /// <summary>the text of each label in the list's rows, one string per row</summary>
        public static string[] Rows(ListView list) => list.TemplatedItems.Select(cell => string.Join("|", Labels(((ViewCell)cell).View))).ToArray();

        private static string[] Labels(View view) => view is Layout<View> layout ? layout.Children.SelectMany(Labels).ToArray()
                                                   : view is Label label ? new[] { label.Text } : new string[0];

        public override void Dispose()
        {
            Console.SetOut(_console);
            Server.Dispose();
            base.Dispose();
        }
    }
}
