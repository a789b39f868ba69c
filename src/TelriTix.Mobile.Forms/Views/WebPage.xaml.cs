using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Services.Interfaces;
using TelriTix.Mobile.Forms.ViewModels;
using Toolbox.Portable.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelriTix.Mobile.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebPage : ContentPage
    {
        private readonly ISettingsService _settingsService;

        private WebPageViewModel ViewModel { get; }

        public WebPage(ContentCategoryElement contentCategoryElement)
        {
            InitializeComponent();

            _settingsService = ServiceContainer.Resolve<ISettingsService>();
            ViewModel = new WebPageViewModel(contentCategoryElement);

            Title = contentCategoryElement.Name;
            Browser.Source = contentCategoryElement.Link;

            var favouriteItem = new ToolbarItem("Favourite", null, () => ViewModel.UpdateFavourite(contentCategoryElement));
            favouriteItem.SetBinding(ToolbarItem.IconProperty, new Binding { Source = ViewModel, Path = nameof(ViewModel.FavouriteIcon) });
            ToolbarItems.Add(favouriteItem);
        }

        // #57458 : Open menu when click back from browser pages
        protected override bool OnBackButtonPressed()
        {
            if (_settingsService.OpenMenuOnBackNavigation && Application.Current.MainPage is MasterDetailPage masterPage)
                masterPage.IsPresented = true;

            return base.OnBackButtonPressed();
        }
    }
}
