using Xamarin.Forms;

namespace TelriTix.Mobile.Forms.Converters
{
    public partial class ContentCategoryElementRequestDataTemplateSelector
    {
        /// <summary>
        /// Set from WhiteColor in the constructor and read each time a cell is built.
        /// </summary>
        public Color ColorOfText { get; set; }
    }
}
