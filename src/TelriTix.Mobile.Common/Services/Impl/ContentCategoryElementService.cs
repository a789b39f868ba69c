/*
 * Answers content-element queries from the synced data. Every method reads
 * SyncData/ContentElement.json under the documents folder afresh, deserializes the whole list and
 * filters it in memory, so results reflect the latest download with no cache in between. All four
 * apply the same visibility rule: the element's Countries must contain the given country, its
 * Personae the given persona, and today must fall inside its active window. Nothing is caught, so
 * a missing or malformed file reaches the caller as an exception.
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
    public class ContentCategoryElementService : IContentCategoryElementService
    {
        /// <summary>
        /// Matches the element's Category against the category's Nickname after replacing spaces
        /// with underscores and lowercasing both, so "Ticket Office" and "ticket_office" compare
        /// equal; results are sorted by Order.
        /// </summary>
        public List<ContentCategoryElement> GetContentCategoryElementsAsync(ContentCategory contentCategory
             ,string country
             ,string persona)
        {
            var path = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "SyncData"), "ContentElement.json");
            var sContentElement = File.ReadAllText(path);
            // The date window is half-open, StartDate <= today < EndDate: an element ending
            // tomorrow shows today, one ending today does not. Country and persona are exact
            // membership checks.
            return JsonConvert.DeserializeObject<List<ContentCategoryElement>>(sContentElement)
                               .Where(x => x.Category.Replace(" ", "_").ToLower() == contentCategory.Nickname.Replace(" ", "_").ToLower()
                                           && x.Countries.Contains(country)
                                           && x.Personae.Contains(persona)
                                           && x.EndDate > DateTime.Today
                                           && x.StartDate <= DateTime.Today)
                               .OrderBy(x => x.Order)
                               .ToList();
        }

        /// <summary>
        /// Keeps only elements flagged IsPopular that pass the same country, persona and date
        /// checks, in file order since nothing sorts them.
        /// </summary>
        public List<ContentCategoryElement> GetPopularElementsAsync(string country, string persona)
        {
            var path = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "SyncData"), "ContentElement.json");
            var sContentElement = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<List<ContentCategoryElement>>(sContentElement)
                              .Where(x => x.IsPopular
                                          && x.Countries.Contains(country)
                                          && x.Personae.Contains(persona)
                                          && x.EndDate > DateTime.Today
                                          && x.StartDate <= DateTime.Today)
                              .ToList();
        }

        /// <summary>
        /// Name matching uses List.Contains, so it is exact and case-sensitive; an empty namesList
        /// gives an empty result, and output follows file order rather than the order of namesList.
        /// </summary>
        public List<ContentCategoryElement> GetContentCategoryElementsByNamesAsync(List<string> namesList, string country
                                                                                , string persona)
        {
            var path = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "SyncData"), "ContentElement.json");
            var sContentElement = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<List<ContentCategoryElement>>(sContentElement)
                  .Where(x => namesList.Contains(x.Name)
                              && x.Countries.Contains(country)
                              && x.Personae.Contains(persona)
                              && x.EndDate > DateTime.Today
                              && x.StartDate <= DateTime.Today).ToList();
        }

        /// <summary>
        /// Case-insensitive substring match on Category or Name, so the term "conc" finds an
        /// element named "Concerts". An empty term matches every visible element, while a null term
        /// throws from ToLower as soon as an element passes the other checks.
        /// </summary>
        public List<ContentCategoryElement> Search(string searchTerm, string country
                                                                    , string persona)
        {
            var path = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "SyncData"), "ContentElement.json");
            var sContentElement = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<List<ContentCategoryElement>>(sContentElement)
              .Where(x => 
                          x.Countries.Contains(country)
                          && x.Personae.Contains(persona)
                          && x.StartDate <= DateTime.Today
                          && x.EndDate > DateTime.Today
                          && (x.Category.ToLower().Contains(searchTerm.ToLower())
                          || x.Name.ToLower().Contains(searchTerm.ToLower()))).ToList();
        }

    }

}
