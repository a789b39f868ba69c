/*
 * Lets the user choose a location and then a persona, and keeps the main page's content list in
 * step with those choices. When the page appears with a network connection, it downloads sync data
 * on a background task, flags the settings service as updated, then refreshes the page and the
 * main list on the UI thread. Without a connection, it only reports "No Connection!" when no data
 * exists. The Done toolbar item stays on this page until both a location and a persona are set.
 */
using System;
using Toolbox.Portable.Infrastructure;
using TelriTix.Mobile.Common.Services.Interfaces;
using TelriTix.Mobile.Forms.Converters;
using TelriTix.Mobile.Forms.Extensions;
using TelriTix.Mobile.Forms.ViewModels;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelriTix.Mobile.Forms.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        private readonly ISettingsService _settingsService;

        private SettingsTemplateSelector SettingsTemplateSelector { get; set; }
        public SettingsViewModel ViewModel { get; }

        public SettingsPage()
        {
            InitializeComponent();

            _settingsService = ServiceContainer.Resolve<ISettingsService>(false);
            SettingsTemplateSelector = new SettingsTemplateSelector();
            ViewModel = new SettingsViewModel();

            // The returned task is not awaited, so the lists fill in later through their bindings
            // rather than before the constructor returns.
            ViewModel.InitAsync();

            BindingContext = ViewModel;

            LocationList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "CountryRequests");
            LocationList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            // OneWayToSource writes the list's pull-to-refresh state into IsBusy; the list never
            // reads IsBusy back.
            LocationList.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWayToSource);
            // Both lists share this one selector instance.
            LocationList.ItemTemplate = SettingsTemplateSelector;

            PersonaList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "PersonaRequests");
            PersonaList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            PersonaList.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWayToSource);
            PersonaList.ItemTemplate = SettingsTemplateSelector;
            // The persona list stays hidden until a location is chosen, which forces location to
            // be picked first.
            PersonaList.SetBinding(IsVisibleProperty, "LocationSet");

            ToolbarItems.Add(new ToolbarItem("Done", null, async () =>
            {
                // Location is checked before persona, so with neither set only the location alert
                // shows.
                if (!ViewModel.LocationSet)
                {
                    await DisplayAlert("Select Location", "You must select a location from the list",
                        "OK");
                    return;
                }

                if (!ViewModel.PersonaSet)
                {
                    await DisplayAlert("Select Persona", "You must select a persona from the list",
                        "OK");
                    return;
                }
                // Replaces the whole root page, so this settings page is dropped from the app.
                Application.Current.MainPage = new MainPage();
            }));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (CrossConnectivity.Current.IsConnected)
            {
                ProgressLabel.Text = "Syncing Data";
                // The download runs off the UI thread, and Refresh is posted back to the main
                // thread because it changes controls.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    await ServiceContainer.Resolve<IFileDownloadService>(false).FileDownload(App.SyncUrl);
                    _settingsService.DataUpdated = true;
                    Device.BeginInvokeOnMainThread(Refresh);
                });
            }
            else
            {
                // Offline, the label stays visible only when there is no data to show.
                ProgressLabel.IsVisible = ViewModel.NoDataExists;
                ActivityIndicator.IsRunning = false;
                ActivityIndicator.IsVisible = false;

                if (ViewModel.NoDataExists)
                {
                    ProgressLabel.Text = "No Connection!";
                }
            }
        }

        private void Refresh()
        {
            ViewModel.InitAsync();
            ProgressLabel.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            ActivityIndicator.IsVisible = false;

            // The main page's binding context is cast to ContentCategoryListViewModel; a null
            // context skips the main-list update.
            if (Application.Current.MainPage.BindingContext == null) return;
            var vm = ((ContentCategoryListViewModel) Application.Current.MainPage.BindingContext);
            // Copies the stored country and persona so the main list reloads against the newly
            // downloaded data.
            vm.Country = _settingsService.Country;
            vm.Persona = _settingsService.Persona;
            vm.InitAsync();
        }

        private void locationList_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selected item's string form is used as the country value, both here and on the
            // main list.
            ViewModel.SetCountrySettings(e.SelectedItem.ToString());

            if (Application.Current.MainPage.BindingContext == null) return;
            var vm = ((ContentCategoryListViewModel) Application.Current.MainPage.BindingContext);
            vm.Country = e.SelectedItem.ToString();
            vm.InitAsync();
        }

        private void personaList_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Same flow as the location handler, applied to the persona.
            ViewModel.SetPersonaSettings(e.SelectedItem.ToString());

            if (Application.Current.MainPage.BindingContext == null) return;
            var vm = ((ContentCategoryListViewModel) Application.Current.MainPage.BindingContext);
            vm.Persona = e.SelectedItem.ToString();
            vm.InitAsync();
        }
    }
}
