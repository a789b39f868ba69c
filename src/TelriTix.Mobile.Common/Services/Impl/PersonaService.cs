/*
 * Returns the personas from Personae.json that some content element active today offers in the
 * given country, matching each persona's Name exactly against the elements' Personae lists.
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
    public class PersonaService : IPersonaService
    {
        public List<Persona> GetPersonasAsync(string country)
        {
            var dirSyncData = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "SyncData");
            var pathPersonae = Path.Combine(dirSyncData, "Personae.json");
            var pathContentElement = Path.Combine(dirSyncData, "ContentElement.json");
            string sPersonae = File.ReadAllText(pathPersonae);
            string sContentElement = File.ReadAllText(pathContentElement);
            var jsonResult = JsonConvert.DeserializeObject<List<Persona>>(sPersonae);
            // Keeps the elements assigned to the country whose StartDate <= today < EndDate.
            var contentElement = JsonConvert.DeserializeObject<List<ContentCategoryElement>>(sContentElement)
                                            .Where(x =>x.Countries.Contains(country) 
                                                    && x.StartDate <= DateTime.Today
                                                    && x.EndDate > DateTime.Today);
            // Flattens their persona lists into one distinct set: elements offering [Student,
            // Family] and [Family] give Student and Family.
            var filteredElements = contentElement.Where(c => c.Countries.Contains(country))
                                                .SelectMany(c => c.Personae)
                                                .Distinct()
                                                .ToList();
            // Output keeps Personae.json order; a country with no active elements gives an empty
            // list.
            return jsonResult.Where(l=> filteredElements.Contains(l.Name))
                                .ToList();
        }
    }


}
