namespace TelriTix.Mobile.Forms.ViewModels
{
    public partial class Grouping
    {
        /// <summary>
        /// Get-only, so both values are fixed when the group is constructed.
        /// </summary>
        public string Name { get; }
        public string Icon { get; }
    }
}
