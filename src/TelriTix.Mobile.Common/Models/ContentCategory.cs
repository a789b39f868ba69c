namespace TelriTix.Mobile.Common.Models
{
    /// <summary>
    /// Categories are matched to elements by Nickname, not by Name.
    /// </summary>
    public class ContentCategory
    {
        public string Name                   { get; set; }
        /// <summary>
        /// Compared with ContentCategoryElement.Category after lowercasing and turning spaces into
        /// underscores.
        /// </summary>
        public string Nickname               { get; set; }
        public int    Order                  { get; set; }
        public string BackgroundImage        { get; set; }
        public string HeaderBackgroundColour { get; set; }
    }
}
