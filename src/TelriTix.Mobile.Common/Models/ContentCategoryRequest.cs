namespace TelriTix.Mobile.Common.Models
{
    public class ContentCategoryRequest
    {
        public ContentCategory ContentCategory { get; set; }

        /// <summary>
        /// Both pass-throughs throw when ContentCategory has not been set.
        /// </summary>
        public string ContentCategoryName                   => ContentCategory.Name;
        public string ContentCategoryHeaderBackgroundColour => ContentCategory.HeaderBackgroundColour;
    }
}
