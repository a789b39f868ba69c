/*
 * Lists the categories that currently have something to show. It reads Categories.json and
 * ContentElement.json from the SyncData folder, keeps the elements active today for the given
 * country and persona, and returns only the categories whose nickname matches one of those
 * elements' category names, sorted by Order.
 */
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Repositories.Interfaces;
using TelriTix.Mobile.Common.Services.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.IO;
namespace TelriTix.Mobile.Common.Services.Impl
{
    public class ContentCategoryService : IContentCategoryService
    {
        public async Task<List<ContentCategory>> GetContentCategoriesAsync(string country
                                                                           , string persona)
        {
            var dirSyncData = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "SyncData");
            var pathCategories = Path.Combine(dirSyncData, "Categories.json");
            var pathContentElement=  Path.Combine(dirSyncData, "ContentElement.json");
            string sCategories = File.ReadAllText(pathCategories);
            var sContentElement = File.ReadAllText(pathContentElement);
            var jsonResult = JsonConvert.DeserializeObject<List<ContentCategory>>(sCategories);
            // Dates are filtered first; the country and persona filter then runs on the same lazy
            // sequence, which is evaluated once by the ToList below.
            var contentElement = JsonConvert.DeserializeObject<List<ContentCategoryElement>>(sContentElement)
                                                .Where(c => c.EndDate > DateTime.Today
                                                && c.StartDate <= DateTime.Today);
            // Category names are normalised the same way as the nicknames (spaces to underscores,
            // lowercase), so "Live Music" matches nickname "live_music"; Distinct keeps one entry
            // per category.
            var filteredElements = contentElement
                                        .Where(c => c.Countries.Contains(country) 
                                                   && c.Personae.Contains(persona))
                                        .Select(c => c.Category.Replace(" ", "_").ToLower())
                                        .Distinct()
                                        .ToList();

            // A category with no active matching element is dropped, even if Categories.json lists
            // it.
            return jsonResult
                        .Where(c => filteredElements.Contains(c.Nickname.Replace(" ", "_").ToLower()))
                        .OrderBy(c => c.Order)
                        .ToList();
        }
    }

}
