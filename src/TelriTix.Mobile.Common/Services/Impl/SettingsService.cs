/*
 * Persists user choices and splash appearance flags through the cross-platform settings plugin,
 * one key per property, read and written on every access rather than cached. Country, Persona and
 * SyncTime default to an empty string, the splash-related flags fall back to Splash.Default until
 * a value is stored, and Favourites is kept as a JSON array string. FileDownloadService writes
 * SyncTime after each successful unzip and copies the splash values in, and its download URL only
 * gains the sync time once that value is non-empty.
 */
using System.Collections.Generic;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Services.Interfaces;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace TelriTix.Mobile.Common.Services.Impl
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Storage keys; renaming one strands the value already saved under the old key, so the
        /// property reads its default again.
        /// </summary>
        private const string Setting_Country                   = "Country";
        private const string Setting_Favourites                = "Favourites";
        private const string Setting_Persona                   = "Persona";
        private const string Setting_SyncTime                  = "SyncTime";
        private const string Setting_OpenMenuOnLaunch          = "OpenMenuOnLaunch";
        private const string Setting_BackgroundImage           = "BackgroundImage";
        private const string Setting_LogoImage                 = "LogoImage";
        private const string Setting_AnimationPageTransitions = "AnimationPageTransitions";
        private const string Setting_DataUpdated               = "DataUpdated";
        private const string Setting_OpenMenuOnBackNavigation = "OpenMenuOnBackNavigation";    // #57458 16-Nov-2018 : Open menu when click back from browser pages

		/// <summary>
		/// Fetched from CrossSettings.Current on each access.
		/// </summary>
		private static ISettings Settings => CrossSettings.Current;

		public string Country
		{
		    get => Settings.GetValueOrDefault(Setting_Country, string.Empty);
		    set => Settings.AddOrUpdateValue(Setting_Country, value);
		}

		public string Persona
		{
		    get => Settings.GetValueOrDefault(Setting_Persona, string.Empty);
		    set => Settings.AddOrUpdateValue(Setting_Persona, value);
		}

        /// <summary>
        /// Empty means no successful sync yet; otherwise it holds the UTC round-trip timestamp
        /// written by FileDownloadService.
        /// </summary>
        public string SyncTime
        {
            get => Settings.GetValueOrDefault(Setting_SyncTime, string.Empty);
            set => Settings.AddOrUpdateValue(Setting_SyncTime, value);
        }

        /// <summary>
        /// Each get deserializes a new list, so adding to the returned list stores nothing until
        /// the whole list is assigned back.
        /// </summary>
        public List<string> Favourites
        {
            get
            {
                var value = Settings.GetValueOrDefault(Setting_Favourites, string.Empty);
                return string.IsNullOrEmpty(value)
                    ? new List<string>()
                    : JsonConvert.DeserializeObject<List<string>>(value);
            }
            // Assigning null stores the JSON text null, which reads back as null rather than an
            // empty list, because only an absent or empty value yields the new list.
            set
            {
                var json = JsonConvert.SerializeObject(value);
                Settings.AddOrUpdateValue(Setting_Favourites, json);
            }
        }

	    /// <summary>
	    /// Until a splash value is stored, this and the other splash flags report the
	    /// Splash.Default values.
	    /// </summary>
	    public bool OpenMenuOnLaunch
	    {
	        get => Settings.GetValueOrDefault(Setting_OpenMenuOnLaunch, Splash.Default.OpenMenuOnLaunch);
	        set => Settings.AddOrUpdateValue(Setting_OpenMenuOnLaunch, value);
	    }

        public string BackgroundImage
        {
            get => Settings.GetValueOrDefault(Setting_BackgroundImage, Splash.Default.BackgroundImage);
            set => Settings.AddOrUpdateValue(Setting_BackgroundImage, value);
        }

	    public string LogoImage
	    {
	        get => Settings.GetValueOrDefault(Setting_LogoImage, Splash.Default.LogoImage);
	        set => Settings.AddOrUpdateValue(Setting_LogoImage, value);
	    }

        public bool AnimationPageTransitions
        {
            get => Settings.GetValueOrDefault(Setting_AnimationPageTransitions, Splash.Default.AnimationPageTransitions);
            set => Settings.AddOrUpdateValue(Setting_AnimationPageTransitions, value);
        }

        /// <summary>
        /// A plain flag under its own key, false until something sets it.
        /// </summary>
        public bool DataUpdated
        {
            get => Settings.GetValueOrDefault(Setting_DataUpdated, false);
            set => Settings.AddOrUpdateValue(Setting_DataUpdated, value);
        }

        public bool OpenMenuOnBackNavigation
        {
            get => Settings.GetValueOrDefault(Setting_OpenMenuOnBackNavigation, Splash.Default.OpenMenuOnBackNavigation);
            set => Settings.AddOrUpdateValue(Setting_OpenMenuOnBackNavigation, value);
        }
    }
}
