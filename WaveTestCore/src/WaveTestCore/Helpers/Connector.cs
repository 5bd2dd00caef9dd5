/*
 * Holds the default test port. Picks the first network interface that is usable, connected and not
 * loopback, or returns null when none qualifies.
 */
using Sockets.Plugin;
using Sockets.Plugin.Abstractions;
using System.Linq;
using System.Threading.Tasks;

namespace WaveTestCore.Helpers
{
    public static class Connector
    {
        public static readonly int DefaultTestPort = 60000;

        public static async Task<CommsInterface> GetElegibleInterface()
        {
            return (await CommsInterface.GetAllInterfacesAsync())
                .Where(i => i.IsUsable && i.ConnectionStatus == CommsInterfaceStatus.Connected && !i.IsLoopback)
                .FirstOrDefault();
        }
    }
}
