/*
 * Shows the home screen's favourites and search lists and opens whichever element is tapped. The
 * constructor creates the view model and, if data is not yet marked updated and the device is
 * online, downloads from App.SyncUrl on a background task, then clears the busy flags and
 * re-initialises the main page's view model on the main thread. OnAppearing wires all bindings on
 * the first appearance and afterwards only re-runs InitAsync. A tap records telemetry, then
 * launches an app or link or pushes a web page, depending on the element's LinkType.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Services.Interfaces;
using TelriTix.Mobile.Forms.Converters;
using TelriTix.Mobile.Forms.ViewModels;
using Plugin.Connectivity;
using Toolbox.Portable.Infrastructure;
namespace TelriTix.Mobile.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class HomeDetailsPage : ContentPage
    {
        readonly ISettingsService _settingsService;
        HomePageViewModel ViewModel { get; set; }
        ContentCategoryElementRequestDataTemplateSelector ElementTemplateSelector;

        public HomeDetailsPage()
        {
            InitializeComponent();

            _settingsService = ServiceContainer.Resolve<ISettingsService>(false);

            ViewModel = new HomePageViewModel();
            CheckSync();
        }

        void CheckSync()
        {
            // The sync is skipped once an earlier download has set DataUpdated, and also when
            // offline; nothing here retries it later.
            if (_settingsService.DataUpdated)
                return;

            if (!CrossConnectivity.Current.IsConnected)
                return;

            // Set before the download starts so that OnAppearing can mark the master list busy if
            // the page appears while the sync is still running.
            ViewModel.IsSyncing = true;
            Task.Run(async () =>
            {
                var fileDownloadService = ServiceContainer.Resolve<IFileDownloadService>(false);
                await fileDownloadService.FileDownload(App.SyncUrl);

                // Set only after FileDownload returns, so a later construction of this page skips
                // the download.
                _settingsService.DataUpdated = true;
                // The task runs off the UI thread, so the bound properties are changed back on the
                // main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel.IsSyncing = false;
                    ((ContentCategoryListViewModel)(Application.Current.MainPage as MasterDetailPage).Master.BindingContext).IsBusy = false;
                    // InitAsync reloads the main page's view model with the downloaded data and is
                    // skipped when that page has no binding context.
                    if (Application.Current.MainPage.BindingContext == null)
                        return;

                    ((ContentCategoryListViewModel)Application.Current.MainPage.BindingContext).InitAsync();
                });
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext becomes ViewModel further down, so every appearance after the first
            // takes this branch and only refreshes the data.
            if (BindingContext is HomePageViewModel)
            {
                ViewModel.InitAsync();
            }
            else
            {
                // The master list stays busy until the sync callback resets IsBusy.
                if (ViewModel.IsSyncing)
                    ((ContentCategoryListViewModel)(Application.Current.MainPage as MasterDetailPage).Master.BindingContext).IsBusy = true;


                ElementTemplateSelector = new ContentCategoryElementRequestDataTemplateSelector(this);
                ViewModel.InitAsync();

                BindingContext = ViewModel;

                this.homePage.Title = ViewModel.GetTitle();
                HomePageBackGround.SetBinding(Image.SourceProperty, "BackgroundImage");

                FavouritesList.SetBinding(ListView.ItemsSourceProperty, "GroupedList");
                FavouritesList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
                // TwoWay lets the pull-to-refresh gesture write IsBusy back to the view model.
                FavouritesList.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
                // The inverse converter makes the favourites list visible exactly when SearchMode
                // is false, the opposite of the search list.
                FavouritesList.SetBinding(IsVisibleProperty, "SearchMode", BindingMode.TwoWay, new InverseBoolConverter());
                FavouritesList.ItemTemplate = ElementTemplateSelector;

                SearchList.SetBinding(ListView.ItemsSourceProperty, "SearchRequests");
                SearchList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
                SearchList.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
                SearchList.SetBinding(IsVisibleProperty, "SearchMode");
                SearchList.ItemTemplate = ElementTemplateSelector;

                SearchList.SetBinding(IsVisibleProperty, "SearchMode");

                SearchEntry.SetBinding(Entry.TextProperty, "SearchText");

                ClearButton.SetBinding(Button.CommandProperty, nameof(ViewModel.ClearSearchCommand));
            }
        }

        /// <summary>
        /// Runs a search on every text change, using the new text.
        /// </summary>
        async void SearchEntry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.Search(e.NewTextValue);
        }

        async void elementlistView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var element = ((ContentCategoryElementRequest)e.Item).ContentCategoryElement;

            Telemetry.Track(element, ViewModel.Country, ViewModel.Persona);

            // ExternalAppLink passes both the link and the app link, ExternalLink passes a null
            // app link, and any other type opens in a WebPage, animated according to the settings.
            switch (element.LinkType)
            {
                case "ExternalAppLink":
                    await ViewModel.LaunchApp(element.Link, element.AppLink);
                    break;
                case "ExternalLink":
                    await ViewModel.LaunchApp(element.Link, null);
                    break;
                default:
                    await Navigation.PushAsync(new WebPage(element), _settingsService.AnimationPageTransitions);
                    break;
            }
        }
    }
}
