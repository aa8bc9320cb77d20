// Stand-in for the Ozeki VoIP SDK, which is not served: its network helpers.
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Ozeki.Network
{
    /// <summary>
    /// The transport a SIP listener uses, under the names its callers spell.
    /// </summary>
    public enum TransportType
    {
        UDP,
        Tcp,
    }

    public static class NetworkAddressHelper
    {
        /// <summary>
        /// The machine's first IPv4 address that is not loopback, or loopback when it has none.
        /// </summary>
        public static IPAddress GetLocalIP()
        {
            return Dns.GetHostAddresses(Dns.GetHostName())
                      .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)) ?? IPAddress.Loopback;
        }
    }
}
