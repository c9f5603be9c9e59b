// Stand-in for the host's connectivity service, which the host hands to the component: it answers
// from the machine's network interfaces, as the example host needs and no more.
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Component.Contracts;

namespace Component.Http.Stubs
{
    public class InternetConnectivityWatchdog : IInternetConnectivityWatchdog
    {
        public Task<bool> IsInternetConnected()
        {
            return Task.FromResult(NetworkInterface.GetIsNetworkAvailable());
        }
    }
}
