/*
 * Drives the home page. It loads favourite and popular content elements for the country and
 * persona held in settings, wraps each one in a request object and publishes them as two groups in
 * GroupedList. Search fills a separate SearchRequests list and colours each hit by whether its
 * name is a favourite, while SearchMode tells the view which list to show. Toggling a favourite
 * rewrites the stored list, then recolours search results, reloads favourites and rebuilds the
 * groups, in that order, so every list matches the new settings. Refresh goes through an IsBusy
 * guard so overlapping pulls are ignored.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Toolbox.Portable.Infrastructure;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Services.Interfaces;
using Toolbox.Portable.Services;
using Xamarin.Forms;

namespace TelriTix.Mobile.Forms.ViewModels
{
    public partial class HomePageViewModel : BasePageViewModel
    {
        /// <summary>
        /// These services come from the shared ServiceContainer in the constructor, so they must be
        /// registered before the view model is created.
        /// </summary>
        private readonly ISettingsService                 _settingsService;
        private readonly ILaunchAppService                _launchAppService;
        private readonly IContentCategoryElementService   _contentCategoryElementService;
        private          string                           _searchText;
        private          bool                             _isSyncing;
        /// <summary>
        /// True while a non-empty search term is active; Search turns it off when the term is null
        /// or empty.
        /// </summary>
        private          bool                             _searchMode;

        public HomePageViewModel()
        {
            _settingsService                 = ServiceContainer.Resolve<ISettingsService>();
            _contentCategoryElementService   = ServiceContainer.Resolve<IContentCategoryElementService>();
            _launchAppService                = ServiceContainer.Resolve<ILaunchAppService>();
        }

        /// <summary>
        /// These read settings on every access and raise no change notification of their own.
        /// </summary>
        public string Country => _settingsService.Country;
        public string Persona => _settingsService.Persona;
        public string BackgroundImage => _settingsService.BackgroundImage;
        
        public bool IsSyncing
        {
            get => _isSyncing;
            set => RaiseAndUpdate(ref _isSyncing, value);
        }

        public bool SearchMode
        {
            get => _searchMode;
            set => RaiseAndUpdate(ref _searchMode, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => RaiseAndUpdate(ref _searchText, value);
        }

        /// <summary>
        /// Each read of these properties builds a new Command; FavouriteCommand passes its string
        /// parameter, a content name, to Favourite.
        /// </summary>
        public ICommand ClearSearchCommand  => new Command(async () => await ClearSearch());
        public Command  FavouriteCommand    => new Command<string>(Favourite);
        public Command  RefreshCommand      => new Command(async () => await OnRefresh());

        public ObservableCollection<ContentCategoryElementRequest> FavouriteRequests
        {
            get => _favouriteRequests;
            set => RaiseAndUpdate(ref _favouriteRequests, value);
        }

        public ObservableCollection<ContentCategoryElementRequest> SearchRequests
        {
            get => _searchRequests;
            set => RaiseAndUpdate(ref _searchRequests, value);
        }

        public ObservableCollection<ContentCategoryElementRequest> PopularRequests
        {
            get => _popularRequests;
            set => RaiseAndUpdate(ref _popularRequests, value);
        }

        /// <summary>
        /// The first load runs without the IsBusy guard that RefreshCommand applies.
        /// </summary>
        public override Task InitAsync() => LoadDataAsync();

        private async Task OnRefresh()
        {
            // While a refresh is in progress this returns at once, so repeated pull gestures don't
            // start parallel loads.
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                await LoadDataAsync();
            }
            finally
            {
                // Reset in finally so a load that throws doesn't leave the page marked busy.
                IsBusy = false;
            }
        }

        private async Task LoadDataAsync()
        {
            // Favourites is a list of content names; the service maps those names to elements
            // filtered by the current country and persona.
            var favourites = _settingsService.Favourites;

            FavouriteRequests = new ObservableCollection<ContentCategoryElementRequest>(_contentCategoryElementService.GetContentCategoryElementsByNamesAsync(favourites, _settingsService.Country, _settingsService.Persona)
                                                                                                                       .Select(c => new ContentCategoryElementRequest
                                                                                                                            {
                                                                                                                                ContentCategoryElement = c
                                                                                                                            }));
            // Popular elements use the same country and persona filter and are wrapped the same
            // way, with no colour set.
            PopularRequests = new ObservableCollection<ContentCategoryElementRequest>(_contentCategoryElementService.GetPopularElementsAsync(_settingsService.Country,
                                                                                                                                           _settingsService.Persona).Select(c =>
                                                                                          new ContentCategoryElementRequest
                                                                                          {
                                                                                              ContentCategoryElement = c
                                                                                          }));
            // The groups hold the collection instances rather than the properties, so they are
            // rebuilt after both collections have been replaced.
            AddFavouritesAndPopularToGroupList();
        }

        /// <summary>
        /// Builds the header text: country "A" with persona "B" gives "A - B", a null or empty
        /// persona gives just "A", and a null or empty country gives an empty string even if a
        /// persona is stored.
        /// </summary>
        public string GetTitle()
        {
            var country = _settingsService.Country;
            var persona = _settingsService.Persona;

            if (string.IsNullOrEmpty(country))
                return "";

            if (!string.IsNullOrEmpty(persona)) return $"{country} - {persona}";

            return country;
        }

        /// <summary>
        /// When an app URI is given, it tries that first. If that launch returns false, or no app
        /// URI was given, it falls back to launching uri alone. The result is whatever the last
        /// attempted launch returned.
        /// </summary>
        public async Task<bool> LaunchApp(string uri, string appUri = null)
        {
            var launchResult = false;
            if (appUri != null)
                launchResult = await _launchAppService.LaunchApp(uri, appUri);

            if (!launchResult) launchResult = await _launchAppService.LaunchApp(uri);

            return launchResult;
        }

        /// <summary>
        /// A null or empty term only turns SearchMode off and leaves SearchRequests as it was. A
        /// whitespace-only term is not empty, so it is trimmed to an empty string and still sent to
        /// the service.
        /// </summary>
        public void Search(string searchTerm)
        {
            var favourites = _settingsService.Favourites;

            if (!string.IsNullOrEmpty(searchTerm))
            {
                SearchMode = true;

                // Hits already in favourites get the HeadingTextColor resource and all others
                // DarkGrayColor; the Forms colour is cast to System.Drawing.Color for the request
                // model.
                SearchRequests =
                    new ObservableCollection<ContentCategoryElementRequest>(_contentCategoryElementService.Search(searchTerm.Trim(), _settingsService.Country, _settingsService.Persona)
                                                                                                          .Select(c => new ContentCategoryElementRequest
                                                                                                               {
                                                                                                                   ContentCategoryElement = c,
                                                                                                                   ContentCategoryElementColor =
                                                                                                                       (System.Drawing.Color) (favourites.Contains(c.Name)
                                                                                                                           ? (Color) Application.Current
                                                                                                                                    .Resources[
                                                                                                                                         "HeadingTextColor"]
                                                                                                                           : (Color) Application.Current
                                                                                                                                    .Resources[
                                                                                                                                         "DarkGrayColor"])
                                                                                                               }));
            }
            else
            {
                SearchMode = false;
            }
        }

        /// <summary>
        /// Only blanks SearchText; SearchMode and SearchRequests are not touched here.
        /// </summary>
        private async Task ClearSearch()
        {
            SearchText = "";
        }

        /// <summary>
        /// Toggles contentName in the stored favourites: a name already present is removed, an
        /// absent one is added.
        /// </summary>
        private void Favourite(string contentName)
        {
            var favouritesList = _settingsService.Favourites;

            if (_settingsService.Favourites.Contains(contentName))
                favouritesList.Remove(contentName);
            else
                favouritesList.Add(contentName);

            // The list is written back through the Favourites setter so settings receive the
            // change.
            _settingsService.Favourites = favouritesList;
            
            // Order matters: search colours and the favourite collection are rebuilt from the new
            // settings before GroupedList, because the group must wrap the newly created
            // FavouriteRequests instance.
            UpdateSearchRequests();
            UpdateFavouriteRequests();
            AddFavouritesAndPopularToGroupList();
        }

        /// <summary>
        /// Recolours the current search hits without searching again. The same elements are kept,
        /// and only the colour is recomputed against the current favourites.
        /// </summary>
        private void UpdateSearchRequests()
        {
            var favourites = _settingsService.Favourites;
            SearchRequests = new ObservableCollection<ContentCategoryElementRequest>(SearchRequests
                                                                                    .Select(c => new
                                                                                           ContentCategoryElementRequest
                                                                                           {
                                                                                               ContentCategoryElement = c.ContentCategoryElement,
                                                                                               ContentCategoryElementColor =
                                                                                                   (System.Drawing.Color) (favourites.Contains(
                                                                                                       c.ContentCategoryElement.Name)
                                                                                                       ? (Color) Application.Current.Resources[
                                                                                                                    "HeadingTextColor"]
                                                                                                       : (Color) Application.Current.Resources[
                                                                                                                    "DarkGrayColor"])
                                                                                           }));
        }

        /// <summary>
        /// Refetches favourite elements by name from the service, so a removed name drops out and
        /// an added one appears.
        /// </summary>
        private void UpdateFavouriteRequests()
        {
            var favourites = _settingsService.Favourites;
            FavouriteRequests = new ObservableCollection<ContentCategoryElementRequest>(_contentCategoryElementService.GetContentCategoryElementsByNamesAsync(favourites, _settingsService.Country, _settingsService.Persona)
                                                                                       .Select(c => new ContentCategoryElementRequest
                                                                                            {
                                                                                                ContentCategoryElement = c
                                                                                            }));
        }

        /// <summary>
        /// Clears and re-adds both groups so the list view shows the current collection instances,
        /// favourites first and popular second. Each group carries a title and an icon glyph
        /// string.
        /// </summary>
        private void AddFavouritesAndPopularToGroupList()
        {
            GroupedList.Clear();

            GroupedList.Add(new Grouping("Favourites", "\uF004", FavouriteRequests));
            GroupedList.Add(new Grouping("Popular", "\uF005", PopularRequests));
        }
    }
}
