/*
 * Backs the settings page, where the user picks a country and then a persona. Countries and
 * personas are loaded from their services and wrapped in request objects whose background marks
 * the stored choice with LightGrayColor and every other entry with GhostWhiteColor. Picking a
 * country saves it, rebuilds both lists, clears any persona the new country doesn't offer, and
 * stores that country's splash background image. Picking a persona saves it and rebuilds only the
 * persona list. LocationSet and PersonaSet tell the view whether each choice exists.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Toolbox.Portable.Infrastructure;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Services.Interfaces;
using System.Runtime.CompilerServices;
using Toolbox.Portable.Mvvm;
using Xamarin.Forms;

namespace TelriTix.Mobile.Forms.ViewModels
{
    public partial class SettingsViewModel : BasePageViewModel
    {
        
        private readonly ICountryService              _countryService;
        private readonly IPersonaService              _personaService;
        private readonly ISettingsService             _settingsService;
        private readonly ISplashService               _splashService;
        private          bool                         _locationSet;
        private          bool                         _personaSet;

        public SettingsViewModel()
        {
            _countryService  = ServiceContainer.Resolve<ICountryService>();
            _personaService  = ServiceContainer.Resolve<IPersonaService>();
            _settingsService = ServiceContainer.Resolve<ISettingsService>();
            _splashService   = ServiceContainer.Resolve<ISplashService>();

            // Both collections start empty so NoDataExists and the bindings have a value before
            // InitAsync loads data.
            _personaRequests = new ObservableCollection<PersonaRequest>();
            _countryRequests = new ObservableCollection<CountryRequest>();
        }

        public bool LocationSet
        {
            get => _locationSet;
            set => RaiseAndUpdate(ref _locationSet, value);
        }

        public bool PersonaSet
        {
            get => _personaSet;
            set => RaiseAndUpdate(ref _personaSet, value);
        }

        /// <summary>
        /// Reads the backing field, so it reflects whichever collection CountryRequests holds now;
        /// it raises no change notification of its own.
        /// </summary>
        public bool NoDataExists => _countryRequests.Count == 0;

        public Toolbox.Portable.Mvvm.Command RefreshCommand => new Toolbox.Portable.Mvvm.Command(async () => await OnRefresh());

        public ICommand GoToSettingsCommand { get; private set; }

        public ObservableCollection<PersonaRequest> PersonaRequests
        {
            get => _personaRequests;
            set => RaiseAndUpdate(ref _personaRequests, value);
        }

        public ObservableCollection<CountryRequest> CountryRequests
        {
            get => _countryRequests;
            set => RaiseAndUpdate(ref _countryRequests, value);
        }

        public override Task InitAsync() => LoadDataAsync();

        /// <summary>
        /// Same guard as the home page: while a refresh is in progress a second call returns at
        /// once, and finally resets the flag even if loading throws.
        /// </summary>
        private async Task OnRefresh()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                await LoadDataAsync();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadDataAsync()
        {
            // Stored settings can only turn these flags on here; an empty value leaves the current
            // flag as it is rather than clearing it.
            if (!string.IsNullOrEmpty(_settingsService.Country))
                _locationSet = true;

            if (!string.IsNullOrEmpty(_settingsService.Persona))
                _personaSet = true;

            // Personas are filtered by the stored country, so both lists reflect whatever settings
            // hold when this runs.
            UpdateLocationList();
            UpdatePersonaList();
        }

        private void UpdateLocationList()
        {
            CountryRequests = new ObservableCollection<CountryRequest>(_countryService
                                                                      .GetCountriesAsync()
                                                                      .Select(c => new CountryRequest
                                                                           {
                                                                               Country = c,
                                                                               BackgroundColor =
                                                                                   (System.Drawing.Color) (_settingsService.Country == c.Name
                                                                                       ? (Color)
                                                                                       Application.Current.Resources["LightGrayColor"]
                                                                                       : (Color)
                                                                                       Application.Current.Resources["GhostWhiteColor"])
                                                                           }));
        }

        private void UpdatePersonaList()
        {
            // Personas are requested for the stored country; with no country set, the service
            // decides what a null or empty filter returns.
            PersonaRequests = new ObservableCollection<PersonaRequest>(_personaService.GetPersonasAsync(_settingsService.Country)
                                                                                      .Select(c => new PersonaRequest
                                                                                           {
                                                                                               Persona = c,
                                                                                               BackgroundColor =
                                                                                                   (System.Drawing.Color) (_settingsService.Persona == c.Name
                                                                                                       ? (Color)
                                                                                                       Application.Current.Resources["LightGrayColor"] :
                                                                                                       (Color)
                                                                                                       Application.Current.Resources["GhostWhiteColor"])
                                                                                           }));
        }

        /// <summary>
        /// Order matters: the country is saved first so the list rebuilds, the persona availability
        /// check and the splash lookup all read the new value.
        /// </summary>
        public void SetCountrySettings(string countryName)
        {
            _settingsService.Country = countryName;
            LocationSet              = true;
            UpdateLocationList();
            UpdatePersonaList();
            ResetPersonaIfItsSetButNotAvailableForSelectedLocation();
            UpdateBackgroundImageForCountry(countryName);
        }

        /// <summary>
        /// Looks up the splash data for the country and copies its background image into settings,
        /// where HomePageViewModel.BackgroundImage reads it.
        /// </summary>
        private void UpdateBackgroundImageForCountry(string countryName)
        {
            var splash = _splashService.GetSplashDataAsync(countryName);
            _settingsService.BackgroundImage = splash.BackgroundImage;
        }

        /// <summary>
        /// Only the persona list is rebuilt, since the country list and background don't depend on
        /// the persona.
        /// </summary>
        public void SetPersonaSettings(string persona)
        {
            _settingsService.Persona = persona;
            PersonaSet = true;
            UpdatePersonaList();
        }

        /// <summary>
        /// Example: with persona "B" stored, switching to a country whose persona list lacks "B"
        /// sets Persona to null and PersonaSet to false. If "B" is offered, or no persona was set,
        /// nothing changes. Names are compared with ordinal string equality.
        /// </summary>
        private void ResetPersonaIfItsSetButNotAvailableForSelectedLocation()
        {
            if (!PersonaSet) return;
            if (_personaService.GetPersonasAsync(_settingsService.Country).Any(x => x.Name == _settingsService.Persona)) return;

            _settingsService.Persona = null;
            PersonaSet               = false;
        }
    }
}
