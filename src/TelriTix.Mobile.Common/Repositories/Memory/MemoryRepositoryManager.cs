using TelriTix.Mobile.Common.Repositories.Interfaces;

namespace TelriTix.Mobile.Common.Repositories.Memory
{
    /// <summary>
    /// Has no state or members beyond IRepositoryManager, which declares none.
    /// </summary>
    public class MemoryRepositoryManager : IRepositoryManager
    {
    }
}
