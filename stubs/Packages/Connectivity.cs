// Stand-in for Xam.Plugin.Connectivity (not served here): the phone is online unless the host or a test says offline.
namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public sealed class CrossConnectivity : Abstractions.IConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();
        public bool IsConnected { get; set; } = true;
    }
}
