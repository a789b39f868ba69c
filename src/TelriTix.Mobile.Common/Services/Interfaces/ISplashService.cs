using TelriTix.Mobile.Common.Models;

namespace TelriTix.Mobile.Common.Services.Interfaces
{
    public interface ISplashService
    {
        /// <summary>
        /// SplashService falls back to Splash.Default when no Splash.json exists.
        /// </summary>
        Splash GetSplashDataAsync(string countryName);
    }
}
