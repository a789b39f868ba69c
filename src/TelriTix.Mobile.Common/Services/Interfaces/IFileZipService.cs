namespace TelriTix.Mobile.Common.Services.Interfaces
{
    public interface IFileZipService
    {
        /// <summary>
        /// FileZipService extracts beside the zip and returns false rather than throwing on
        /// failure.
        /// </summary>
        bool Unzip(string ziplocation);
    }
}
