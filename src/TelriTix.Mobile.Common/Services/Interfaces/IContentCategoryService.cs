using System.Collections.Generic;
using System.Threading.Tasks;
using TelriTix.Mobile.Common.Models;

namespace TelriTix.Mobile.Common.Services.Interfaces
{
    /// <summary>
    /// Returns a Task, unlike the other lookup services here, which return lists directly.
    /// </summary>
    public interface IContentCategoryService
    {
        Task<List<ContentCategory>> GetContentCategoriesAsync(string country, string persona);
    }
}
