using System.Collections.Generic;

namespace TelriTix.Mobile.Common.Services.Interfaces
{
    public interface ISettingsService
    {
        string       Country                  { get; set; }
        string       Persona                  { get; set; }
        /// <summary>
        /// Holds the round-trip UTC time of the last successful unzip. Empty means never synced, so
        /// the bare sync URL is requested.
        /// </summary>
        string       SyncTime                 { get; set; }
        List<string> Favourites               { get; set; }
        bool         OpenMenuOnLaunch         { get; set; }
        string       BackgroundImage          { get; set; }
        string       LogoImage                { get; set; }
        bool         AnimationPageTransitions { get; set; }
        bool         DataUpdated              { get; set; }
        bool         OpenMenuOnBackNavigation { get; set; }
    }
}
