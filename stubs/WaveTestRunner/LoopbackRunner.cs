// Stand-in for the test runner that records and replays a game hosting WaveTestCore. It
// listens on the loopback address at a port chosen at run time, writes that address into the
// `.wetest` file the game reads, waits for the game's Hello, sends one Rec or Run command and
// keeps what comes back. Framing as the client's SenderService/ReceiverService:
// [int32 id][int32 length][BSON payload]. Nothing is compared or reported beyond that answer.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WaveTestCore;
using WaveTestCore.Messages;
using WaveTestCore.Messages.Interfaces;
using WaveTestCore.Model;
using WaveTestCore.Services;

namespace WaveTestRunner
{
    /// <summary>
    /// One exchange with one game: Hello in, a command out, its result in.
    /// </summary>
    public class LoopbackRunner : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string configPath;
        private readonly BsonSerializatorService bson = new BsonSerializatorService();

        /// <summary>
        /// Starts listening and writes <c>.wetest</c> (test mode on, this listener's address) into
        /// the game's working directory.
        /// </summary>
        public LoopbackRunner(string gameDirectory)
        {
            this.listener = new TcpListener(IPAddress.Loopback, 0);
            this.listener.Start();
            var endPoint = (IPEndPoint)this.listener.LocalEndpoint;
            this.configPath = Path.Combine(gameDirectory, TestsConstants.ConfigFileName);
            var config = new VisualTestConfig { Ip = endPoint.Address.ToString(), Port = endPoint.Port, InTestMode = true };
            File.WriteAllText(this.configPath, new JsonSerializatorService().Serialize(config));
        }

        /// <summary>
        /// Gets the greeting the game sent.
        /// </summary>
        public HelloMessage Hello { get; private set; }

        /// <summary>
        /// Waits for the game, sends <paramref name="command"/> and returns the game's answer;
        /// fails when <paramref name="gameExited"/> ends first.
        /// </summary>
        public async Task<IMessage> ExchangeAsync(IMessage command, Task gameExited)
        {
            var accept = this.listener.AcceptTcpClientAsync();
            if (await Task.WhenAny(accept, gameExited) != accept)
            {
                throw new InvalidOperationException("The game ended without connecting");
            }

            using (var client = await accept)
            using (var stream = client.GetStream())
            {
                this.Hello = (HelloMessage)await this.ReadAsync(stream);
                await this.WriteAsync(stream, command);
                return await this.ReadAsync(stream);
            }
        }

        public void Dispose()
        {
            this.listener.Stop();
            File.Delete(this.configPath);
        }

        private async Task WriteAsync(Stream stream, IMessage message)
        {
            byte[] payload = this.bson.Serialize(message);
            byte[] frame = BitConverter.GetBytes(message.MessageId()).Concat(BitConverter.GetBytes(payload.Length)).Concat(payload).ToArray();
            await stream.WriteAsync(frame, 0, frame.Length);
        }

        private async Task<IMessage> ReadAsync(Stream stream)
        {
            int id = BitConverter.ToInt32(await ReadExactlyAsync(stream, 4), 0);
            int length = BitConverter.ToInt32(await ReadExactlyAsync(stream, 4), 0);
            Type type = typeof(IMessage).Assembly.GetTypes()
                .Where(t => typeof(IMessage).IsAssignableFrom(t) && !t.IsInterface)
                .Single(t => ((IMessage)Activator.CreateInstance(t)).MessageId() == id);
            return (IMessage)this.bson.Deserialize(await ReadExactlyAsync(stream, length), type);
        }

        private static async Task<byte[]> ReadExactlyAsync(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = await stream.ReadAsync(buffer, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException("The game closed the connection");
                }

                read += n;
            }

            return buffer;
        }
    }
}
