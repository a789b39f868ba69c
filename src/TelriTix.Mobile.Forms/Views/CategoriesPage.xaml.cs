/*
 * Shows the elements of one content category as a list over a sync-folder background image, and
 * opens whichever element the user taps. The constructor stores the category and sets the
 * background. OnAppearing builds the view model and list bindings the first time the page appears.
 * The tap handler then reads the element's link type: external links are handed to the view
 * model's LaunchApp, and all other elements open in a WebPage.
 */
using System;
using System.IO;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Services.Interfaces;
using TelriTix.Mobile.Forms.Converters;
using TelriTix.Mobile.Forms.ViewModels;
using Toolbox.Portable.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelriTix.Mobile.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoriesPage : ContentPage
    {
        readonly ISettingsService _settingsService;
        readonly string _syncPath;
        readonly string _imageSyncPath;

        ContentCategoryElementRequestDataTemplateSelector ContentCategoryElementRequestDataTemplateSelector
        {
            get;
            set;
        }

        ContentCategoryElementViewModel ViewModel
        {
            get;
            set;
        }

        ContentCategory ContentCategory
        {
            get;
            set;
        }

        public CategoriesPage(ContentCategory contentCategory = null)
        {
            InitializeComponent();
            ContentCategory = contentCategory;
            _settingsService = ServiceContainer.Resolve<ISettingsService>(false);
            // Synced files sit under MyDocuments/SyncData, with images one level deeper in an
            // Images folder.
            _syncPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SyncData");
            _imageSyncPath = Path.Combine(_syncPath, "Images");
            
            if (ContentCategory != null)
            {
                // BackgroundImage is used as a file name joined to the image folder, and the path
                // string converts implicitly to a file image source.
                ContentcategoryBackGround.Source = Path.Combine(_imageSyncPath, ContentCategory.BackgroundImage);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The type check makes setup run only once, so coming back from a pushed WebPage keeps
            // the existing view model and list rather than rebuilding them.
            if (!(BindingContext is ContentCategoryElementViewModel))
            {
                ContentCategoryElementRequestDataTemplateSelector = new ContentCategoryElementRequestDataTemplateSelector(this);
                ViewModel = new ContentCategoryElementViewModel();

                ViewModel.InitAsync(ContentCategory);

                BindingContext = ViewModel;


                if (ContentCategory != null)
                {
                    categoriesPage.Title = ContentCategory.Name;

                    // These bindings name view-model properties resolved against the
                    // BindingContext set above; IsBusy flows one way to show the pull-to-refresh
                    // spinner.
                    contentcategoryelementlistView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ContentCategoryElementRequests");
                    contentcategoryelementlistView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
                    contentcategoryelementlistView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
                    contentcategoryelementlistView.ItemTemplate = ContentCategoryElementRequestDataTemplateSelector;


                }
            }
        }
        async void contentcategoryelementlistView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var contentCategoryElementRequest = e.Item as ContentCategoryElementRequest;
            var contentCategoryElement = contentCategoryElementRequest.ContentCategoryElement;

            Telemetry.Track(contentCategoryElement, ViewModel.Country, ViewModel.Persona);

            // The two external cases return early; any other LinkType falls through to the WebPage
            // push below.
            switch (contentCategoryElement.LinkType)
            {
                case "ExternalLink":
                {
                    await ViewModel.LaunchApp(contentCategoryElement.Link, null);
                    return;
                }
                case "ExternalAppLink":
                {
                    await ViewModel.LaunchApp(contentCategoryElement.Link, contentCategoryElement.AppLink);
                    return;
                }
            }

            // Whether the push animates comes from the settings service.
            await Navigation.PushAsync(new WebPage(contentCategoryElementRequest.ContentCategoryElement), _settingsService.AnimationPageTransitions);
        }
    }
}
