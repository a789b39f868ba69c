namespace TelriTix.Mobile.Common.Models
{
    public class Country
    {
        /// <summary>
        /// Must equal the names in element Countries lists and in the stored country setting.
        /// </summary>
        public string Name            { get; set; }
        public string BackgroundImage { get; set; }
    }
}
