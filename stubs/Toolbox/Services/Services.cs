// Stand-in for Toolbox.Portable's platform service interfaces (the package is not served here).
using System.Globalization;
using System.Threading.Tasks;

namespace Toolbox.Portable.Services
{
    public interface ILocationService
    {
    }

    public interface IBaseUrl
    {
    }

    public interface IAlertService
    {
    }

    public interface ILocalizeService
    {
        CultureInfo GetCurrentCultureInfo();
    }

    public interface IFileStorageService
    {
        void CreateDirectory(string path);
        bool FileExists(string path);
        void DeleteFile(string path);
        void SaveFile(byte[] data, string path);
    }

    public enum LogType
    {
        Error
    }

    public interface ILoggingService
    {
        void Log(LogType logType, string message);
    }

    public interface ILaunchAppService
    {
        Task<bool> LaunchApp(string uri, string appUri = null);
    }
}
