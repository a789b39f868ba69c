// Stand-in for Xam.Plugin.Connectivity (not served here): the device's network switch,
// on by default; a test turns it off.
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new DeviceConnectivity();

        private class DeviceConnectivity : IConnectivity
        {
            public bool IsConnected { get; set; } = true;
        }
    }
}
