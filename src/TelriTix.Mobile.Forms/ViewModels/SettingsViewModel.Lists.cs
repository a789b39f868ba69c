using System.Collections.ObjectModel;
using TelriTix.Mobile.Common.Models;

namespace TelriTix.Mobile.Forms.ViewModels
{
    public partial class SettingsViewModel
    {
        /// <summary>
        /// Neither field has an initialiser, so both start null.
        /// </summary>
        private ObservableCollection<PersonaRequest> _personaRequests;
        private ObservableCollection<CountryRequest> _countryRequests;
    }
}
