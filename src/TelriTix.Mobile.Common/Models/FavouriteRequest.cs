namespace TelriTix.Mobile.Common.Models
{
    /// <summary>
    /// Carries no data; it only selects FavouriteRequestTemplate in SettingsTemplateSelector.
    /// </summary>
    public class FavouriteRequest
    {
    }
}
