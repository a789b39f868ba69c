namespace TelriTix.Mobile.Common.Repositories.Interfaces
{
    /// <summary>
    /// Declares no members, so it can only be used as a marker type.
    /// </summary>
    public interface IRepositoryManager
    {
    }
}
