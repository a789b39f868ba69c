using System.Threading.Tasks;

namespace TelriTix.Mobile.Common.Services.Interfaces
{
    public interface IFileDownloadService
    {
        /// <summary>
        /// True only when data was downloaded, unzipped and applied; errors and 304 give false.
        /// </summary>
        Task<bool> FileDownload(string url);
    }
}
