// Stand-in for the Sockets.Plugin TCP client (TcpSocketClient and its ITcpSocketClient contract)
// that WaveTestCore connects to the test runner with; written from WaveTestCore's calls, over
// System.Net.Sockets.TcpClient. One connection at a time; ReadStream and WriteStream are the
// connection's stream.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Sockets.Plugin.Abstractions;

namespace Sockets.Plugin.Abstractions
{
    /// <summary>
    /// A TCP client connection with a stream to read from and one to write to.
    /// </summary>
    public interface ITcpSocketClient
    {
        Stream ReadStream { get; }

        Stream WriteStream { get; }

        Task ConnectAsync(string address, int port, bool secure = false, CancellationToken cancellationToken = default(CancellationToken));

        Task DisconnectAsync();
    }
}

namespace Sockets.Plugin
{
    /// <summary>
    /// A TCP client over <see cref="TcpClient"/>.
    /// </summary>
    public class TcpSocketClient : ITcpSocketClient
    {
        private TcpClient client;
        private Stream stream;

        public Stream ReadStream => this.stream;

        public Stream WriteStream => this.stream;

        /// <summary>
        /// Connects; a cancelled token closes the attempt and throws <see cref="OperationCanceledException"/>.
        /// With <paramref name="secure"/> the stream is TLS, authenticated against <paramref name="address"/>.
        /// </summary>
        public async Task ConnectAsync(string address, int port, bool secure = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.client = new TcpClient();
            using (cancellationToken.Register(() => this.client.Close()))
            {
                try
                {
                    await this.client.ConnectAsync(address, port);
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            this.stream = this.client.GetStream();
            if (secure)
            {
                var sslStream = new SslStream(this.stream);
                await sslStream.AuthenticateAsClientAsync(address);
                this.stream = sslStream;
            }
        }

        public Task DisconnectAsync()
        {
            this.stream?.Dispose();
            this.client?.Close();
            this.stream = null;
            this.client = null;
            return Task.CompletedTask;
        }
    }
}
