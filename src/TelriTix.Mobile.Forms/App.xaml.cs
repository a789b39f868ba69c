using TelriTix.Mobile.Forms.Views;
using Xamarin.Forms;

namespace TelriTix.Mobile.Forms
{
    public partial class App : Application
    {
        // the sync API that the pages download from; the host points it at its server
        public static string SyncUrl { get; set; } = "https://sync-api.example/api/sync";

        /// <summary>
        /// MainPage is assigned after InitializeComponent so app resources exist when pages and
        /// selectors read them.
        /// </summary>
        public App()
        {
            InitializeComponent();

            MainPage = new StartupPage();
        }
    }
}
