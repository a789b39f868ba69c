/*
 * Builds the splash settings from the synced data. Splash.json supplies the base values, or
 * Splash.Default when that file is absent, and a country in Countries.json with its own
 * BackgroundImage replaces the background. FileDownloadService calls it after each sync and copies
 * the result into settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Services.Interfaces;
using Newtonsoft.Json;

namespace TelriTix.Mobile.Common.Services.Impl
{
    public class SplashService : ISplashService // #57335 - 16-Nov-18: Display background images per country
    {
        /// <summary>Returns the splash data from the SyncData</summary>
        public Splash GetSplashDataAsync(string countryName)
        {
            var splash = ReadDataFromFile("Splash.json", Splash.Default);

            // Null or empty means no country-specific image, so the base background stays.
            var backgroundImage = GetBackgroundImageForCountry(countryName);
            if (!string.IsNullOrEmpty(backgroundImage))
                splash.BackgroundImage = backgroundImage;

            return splash;
        }

        private string GetBackgroundImageForCountry(string countryName)
        {
            // A missing Countries.json gives an empty list and no override; the first country
            // whose Name matches exactly and has a non-empty image wins.
            var countries = ReadDataFromFile<List<Country>>("Countries.json", new List<Country>());

            foreach (var country in countries)
            {
                if (country.Name == countryName && !string.IsNullOrEmpty(country.BackgroundImage))
                    return country.BackgroundImage;
            }
            return null;
        }

        /// <summary>
        /// Only a missing file falls back to the default; a file that exists but is malformed
        /// throws from the deserializer.
        /// </summary>
        private static T ReadDataFromFile<T>(string filename, T defaultIfNoFile)
        {
            var fullpath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SyncData"), filename);
            return File.Exists(fullpath) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(fullpath)) : defaultIfNoFile;
        }
    }
}
