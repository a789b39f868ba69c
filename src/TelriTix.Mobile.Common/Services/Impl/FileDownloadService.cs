using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TelriTix.Mobile.Common.Services.Interfaces;
using Newtonsoft.Json;
using Toolbox.Portable.Services;
using ToolboxLib = Toolbox.Portable.Infrastructure.ServiceContainer;

namespace TelriTix.Mobile.Common.Services.Impl
{
    /// <summary>
    /// defines the downloader helper with helper methods
    /// </summary>
    public class FileDownloadService : IFileDownloadService
    {
        // defines the zip filename to download
        private const string ZipFileName = "downloaded.zip";

        // defines the local zip file path
        private String     LocalFilePath     { get; set; }
        /// <summary>
        /// Points at MyDocuments/SyncData, the folder the JSON services read from.
        /// </summary>
        private String     LocalSyncDataPath { get; set; }

        // set once the completion handler has saved, unzipped and applied the download
        private Boolean    Synced            { get; set; }

        private readonly IFileStorageService _fileStorageService = ToolboxLib.Resolve<IFileStorageService>(false);
        private readonly IFileZipService     _fileZipService     = ToolboxLib.Resolve<IFileZipService>(false);
        private readonly ILoggingService     _loggingService     = ToolboxLib.Resolve<ILoggingService>(false);
        private readonly ISettingsService    _settingsService    = ToolboxLib.Resolve<ISettingsService>(false);
        private readonly ISplashService      _splashService      = ToolboxLib.Resolve<ISplashService>(false);

        /// <summary>
        /// constructor sets the fields
        /// </summary>
        public FileDownloadService()
        {
            LocalSyncDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "SyncData");
            LocalFilePath = Path.Combine(LocalSyncDataPath, ZipFileName);
        }

        /// <summary>
        /// asyncronously downloads a file from a url
        /// </summary>
        /// <param name="url">the url to GET from</param>
        /// <returns>true if the file was successfully downloaded, unzipped and applied</returns>
        public async Task<bool> FileDownload(string url)
        {
            try
            {
                var webClient = new WebClient();

                // Must be attached before the download starts so the handler sees the result;
                // FileDownload returns the Synced flag it sets.
                webClient.DownloadDataCompleted += OnWebClientOnDownloadDataCompleted;

                // Reset on every call, so an unchanged or failed download reports false even after
                // an earlier success.
                Synced = false;
                var syncUrl = url;
                // With a stored sync time, that round-trip UTC string is appended as a path
                // segment. An empty value means no sync has happened yet, so the bare url is
                // requested.
                if (!string.IsNullOrEmpty(_settingsService.SyncTime))
                {
                    syncUrl = url + "/" + _settingsService.SyncTime;
                }
                // A failed request faults this await, and the catch below then logs and returns
                // false.
                await webClient.DownloadDataTaskAsync(new Uri(syncUrl));
                return Synced;
            }
            catch (Exception ex)
            {
                _loggingService.Log(LogType.Error, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Runs when every download completes, successful or not. Exceptions are logged here and
        /// never rethrown.
        /// </summary>
        private void OnWebClientOnDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                // A 304 means the stored data is current: nothing is written, Synced stays false
                // and nothing is logged.
                if ((e.Error is WebException error) && (error.Response is HttpWebResponse response) && (response.StatusCode == HttpStatusCode.NotModified))
                    return; // Nothing to do

                if (e.Error != null)
                {
                    _loggingService.Log(LogType.Error, e.Error.Message);
                    return;
                }

                // get a handle on the file byte[], which is contained in the response
                var file = e.Result;

                // write the data zip file to the local filesystem
                _fileStorageService.CreateDirectory(LocalSyncDataPath);
                
                // The zip stays in SyncData beside the extracted files until the next download
                // replaces it.
                if (_fileStorageService.FileExists(LocalFilePath))
                {
                    _fileStorageService.DeleteFile(LocalFilePath);
                }
                _fileStorageService.SaveFile(file, LocalFilePath);
                if (!_fileZipService.Unzip(LocalFilePath))
                    return; // keep the old sync time, so the next sync fetches the data again
                _settingsService.SyncTime = DateTime.UtcNow.ToString("O"); // UTC ISO 8601
                
                // Must run after the unzip so the splash reads the newly extracted Splash.json and
                // Countries.json.
                UpdateSplashData();
                // Set last, so an exception in UpdateSplashData still reports failure even though
                // the sync time is already stored.
                Synced = true;
            }
            catch (Exception ex)
            {
                _loggingService.Log(LogType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Copies the splash settings for the stored country into settings; that country's
        /// background image, if any, replaces the file's.
        /// </summary>
        private void UpdateSplashData()
        {
            // Exceptional splash screen (can do more than that)
            var splash = _splashService.GetSplashDataAsync(_settingsService.Country);
            _settingsService.OpenMenuOnLaunch          = splash.OpenMenuOnLaunch;
            _settingsService.BackgroundImage           = splash.BackgroundImage;
            _settingsService.LogoImage                 = splash.LogoImage;
            _settingsService.AnimationPageTransitions  = splash.AnimationPageTransitions;
            _settingsService.OpenMenuOnBackNavigation  = splash.OpenMenuOnBackNavigation;    // #57458 16-Nov-2018 : Open menu when click back from browser pages
        }
    }

}
