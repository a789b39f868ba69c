using System.Drawing;

namespace TelriTix.Mobile.Common.Models
{
    public class CountryRequest
    {
        public Country Country         { get; set; }
        public Color   BackgroundColor { get; set; }

        public string CountryName => Country.Name;

        /// <summary>
        /// Returns the bare name for text display, and throws when Country is null.
        /// </summary>
        public override string ToString() => Country.Name;
    }
}
