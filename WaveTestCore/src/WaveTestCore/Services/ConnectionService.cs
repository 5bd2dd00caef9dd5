/*
 * Opens and closes the TCP connection on a socket client that other services share. Connect gives
 * up after a fixed timeout.
 */
using System.Threading;
using System.Threading.Tasks;
using Sockets.Plugin.Abstractions;
using WaveTestCore.Services.Interfaces;

namespace WaveTestCore.Services
{
    public class ConnectionService : IConnectionService
    {
        private const int SocketConnectionTimeout = 5000;

        private readonly ITcpSocketClient socketClient;

        public ConnectionService(ITcpSocketClient socketClient)
        {
            this.socketClient = socketClient;
        }

        public async Task Connect(string ip, int port)
        {
            // The token source cancels itself after 5000 ms, so ConnectAsync is cancelled after
            // five seconds instead of blocking startup indefinitely.
            var cancellationTokenSource = new CancellationTokenSource(SocketConnectionTimeout);
            await socketClient.ConnectAsync(ip, port, false, cancellationTokenSource.Token);
        }

        public async Task Disconnect()
        {
            await socketClient.DisconnectAsync();
        }
    }
}
