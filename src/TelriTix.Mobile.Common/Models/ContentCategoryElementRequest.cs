using System.Drawing;

namespace TelriTix.Mobile.Common.Models
{
    public class ContentCategoryElementRequest
    {
        public ContentCategoryElement ContentCategoryElement      { get; set; }
        public Color                  ContentCategoryElementColor { get; set; }

        /// <summary>
        /// These throw NullReferenceException if ContentCategoryElement is unset; templates bind to
        /// these names.
        /// </summary>
        public string ContentCategoryElementName => ContentCategoryElement.Name;
        public string ContentCategoryElementIcon => ContentCategoryElement.Icon;
    }
}
