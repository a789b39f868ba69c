// Stand-in for the platform services that the Android head hands to Toolbox.Portable:
// this machine's file system, standard error, its UI culture and, like a phone with only
// a browser, a launcher that opens http/https links and nothing else.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Toolbox.Portable.Services;

namespace Toolbox.Platform
{
    public class FileStorageService : IFileStorageService
    {
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public bool FileExists(string path) => File.Exists(path);

        public void DeleteFile(string path) => File.Delete(path);

        public void SaveFile(byte[] data, string path) => File.WriteAllBytes(path, data);
    }

    public class LoggingService : ILoggingService
    {
        public void Log(LogType logType, string message) => Console.Error.WriteLine($"{logType}: {message}");
    }

    public class LocalizeService : ILocalizeService
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;
    }

    public class LaunchAppService : ILaunchAppService
    {
        public Task<bool> LaunchApp(string uri, string appUri = null)
        {
            var target = appUri ?? uri;
            var opened = Uri.TryCreate(target, UriKind.Absolute, out var parsed)
                         && (parsed.Scheme == Uri.UriSchemeHttp || parsed.Scheme == Uri.UriSchemeHttps);
            Console.WriteLine(opened ? $"Open: {target}" : $"Cannot open: {target}");
            return Task.FromResult(opened);
        }
    }

    public class LocationService : ILocationService
    {
    }

    public class AlertService : IAlertService
    {
    }

    public class BaseUrl : IBaseUrl
    {
    }
}
