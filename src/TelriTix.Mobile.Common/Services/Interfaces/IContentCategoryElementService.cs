using System.Collections.Generic;
using TelriTix.Mobile.Common.Models;

namespace TelriTix.Mobile.Common.Services.Interfaces
{
    /// <summary>
    /// The implementation limits every query to elements live today for the given country and
    /// persona.
    /// </summary>
    public interface IContentCategoryElementService
    {
        List<ContentCategoryElement> GetContentCategoryElementsAsync(ContentCategory contentCategory, string country, string persona);
        List<ContentCategoryElement> GetPopularElementsAsync(string country, string persona);
        List<ContentCategoryElement> GetContentCategoryElementsByNamesAsync(List<string> namesList, string country, string persona);
        List<ContentCategoryElement> Search(string searchTerm, string country, string persona);
    }
}
