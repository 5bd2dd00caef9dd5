// Stand-in for the Sockets.Plugin network interface listing (CommsInterface, CommsInterfaceStatus)
// that WaveTestCore's Connector searches for a usable adapter; written from that caller, over
// System.Net.NetworkInformation.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Sockets.Plugin.Abstractions;

namespace Sockets.Plugin.Abstractions
{
    /// <summary>
    /// Whether an interface is up.
    /// </summary>
    public enum CommsInterfaceStatus
    {
        Unknown,
        Connected,
        Disconnected
    }
}

namespace Sockets.Plugin
{
    /// <summary>
    /// One network interface of this machine.
    /// </summary>
    public class CommsInterface
    {
        /// <summary>
        /// Gets a value indicating whether the interface has an IPv4 address to use.
        /// </summary>
        public bool IsUsable { get; private set; }

        public CommsInterfaceStatus ConnectionStatus { get; private set; }

        public bool IsLoopback { get; private set; }

        /// <summary>
        /// Lists the interfaces of this machine.
        /// </summary>
        public static Task<List<CommsInterface>> GetAllInterfacesAsync()
        {
            return Task.Run(() => NetworkInterface.GetAllNetworkInterfaces().Select(FromNetworkInterface).ToList());
        }

        private static CommsInterface FromNetworkInterface(NetworkInterface networkInterface)
        {
            var status = networkInterface.OperationalStatus;
            return new CommsInterface
            {
                IsUsable = networkInterface.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork),
                ConnectionStatus = status == OperationalStatus.Up ? CommsInterfaceStatus.Connected
                    : status == OperationalStatus.Down ? CommsInterfaceStatus.Disconnected : CommsInterfaceStatus.Unknown,
                IsLoopback = networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback,
            };
        }
    }
}
