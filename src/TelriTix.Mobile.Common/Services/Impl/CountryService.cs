/*
 * Returns the countries from Countries.json that at least one content element active today is
 * assigned to, matching each country's Name exactly against the elements' Countries lists; persona
 * plays no part here.
 */
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Repositories.Interfaces;
using TelriTix.Mobile.Common.Services.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

namespace TelriTix.Mobile.Common.Services.Impl
{
    public class CountryService : ICountryService
    {
        public List<Country> GetCountriesAsync()
        {
            var dirSyncData = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "SyncData");
            var pathCountries = Path.Combine(dirSyncData, "Countries.json");
            var pathContentElement = Path.Combine(dirSyncData, "ContentElement.json");
            string sCountries = File.ReadAllText(pathCountries);
            string sContentElement = File.ReadAllText(pathContentElement);
            var jsonResult = JsonConvert.DeserializeObject<List<Country>>(sCountries);
            var contentElement = JsonConvert.DeserializeObject<List<ContentCategoryElement>>(sContentElement)
                                            .Where(x => x.StartDate <= DateTime.Today
                                                    && x.EndDate > DateTime.Today);
            // Flattens every active element's country list into one distinct set, so elements with
            // [A, B] and [B, C] give A, B, C.
            var filteredElements = contentElement
                                        .SelectMany(c => c.Countries)
                                        .Distinct()
                                        .ToList();
            // Output keeps Countries.json order, and countries named only by expired or
            // not-yet-started elements are left out.
            return jsonResult.Where(l => filteredElements.Contains(l.Name))
                                .ToList();
        }
    }

}
