using System.IO;
using System.IO.Compression;

using Toolbox.Portable.Services;

using TelriTix.Mobile.Common.Services.Interfaces;

using ToolboxLib = Toolbox.Portable.Infrastructure.ServiceContainer;



namespace TelriTix.Mobile.Common.Services.Impl
{
    /// <summary>
    /// defines the object used to unzip the downloaded file
    /// </summary>
    public class FileZipService : IFileZipService
    {
        // defines the toolbox services we'll use
        private readonly IFileStorageService _fileStorageService = ToolboxLib.Resolve<IFileStorageService>(false);
        private readonly ILoggingService     _loggingService     = ToolboxLib.Resolve<ILoggingService>(false);

        /// <summary>
        /// extracts the zip file to the local path
        /// </summary>
        /// <param name="ziplocation">the zip file, extracted into its own directory</param>
        /// <returns>true if the file could be extracted</returns>
        public bool Unzip(string ziplocation)
        {
            // Extracts beside the zip, so SyncData/downloaded.zip unpacks into SyncData itself.
            try
            {
                // get the base directory where we'll extract the zip file to
                var outputFolder = Path.GetDirectoryName(ziplocation);

                // With overwrite on, files with the same names are replaced, while files absent
                // from the archive remain from earlier syncs.
                using (var archive = ZipFile.OpenRead(ziplocation))
                    archive.ExtractToDirectory(outputFolder, true);
                return true;
            }
            catch (System.Exception ex)
            {
                // Failures are logged and reported as false, so the download keeps its previous
                // sync time.
                _loggingService.Log(LogType.Error, ex.Message);
            }
            return false;
        }
    }
}
