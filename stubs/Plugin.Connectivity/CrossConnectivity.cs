// Stand-in for the Xam.Plugin.Connectivity package (not served here): only the member the app
// calls, CrossConnectivity.Current.IsConnected, read from this machine's real network state.
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
    }
}
