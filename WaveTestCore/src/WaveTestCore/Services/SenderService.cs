/*
 * Writes a message to the shared socket as three consecutive writes: the 4-byte message id, the
 * 4-byte payload length, then the BSON payload. This is the framing ReceiverService reads back.
 */
using System;
using System.Text;
using Sockets.Plugin.Abstractions;
using WaveTestCore.Services.Interfaces;
using System.Threading.Tasks;
using WaveTestCore.Messages.Interfaces;

namespace WaveTestCore.Services
{
    public class SenderService : ISenderService
    {
        private readonly ITcpSocketClient socketClient;
        private readonly IBsonSerializatorService bsonSerializer;

        public SenderService(ITcpSocketClient socketClient, IBsonSerializatorService bsonSerializer)
        {
            this.bsonSerializer = bsonSerializer;
            this.socketClient = socketClient;
        }

        public async Task SendMsg<T>(T message) where T: IMessage
        {
            byte[] messageData = bsonSerializer.Serialize(message);
            int messageType = message.MessageId();

            // Each part is awaited before the next, so the three writes reach the stream in order.
            // Another SendMsg interleaving on the same socket would break the frame.
            await SendType(messageType);
            await SendLength(messageData);
            await SendData(messageData);
        }

        public Task Close()
        {
            return this.socketClient.DisconnectAsync();
        }
        private async Task SendType(int type)
        {
            byte[] typeBytes = BitConverter.GetBytes(type);
            await SendData(typeBytes);
        }

        private async Task SendLength(byte[] data)
        {
            // The length counts payload bytes only, not the type or length prefixes.
            byte[] lengthBytes = BitConverter.GetBytes(data.Length);
            await SendData(lengthBytes);
        }

        private async Task SendData(byte[] data)
        {
            int amountToSend = data.Length;
            await socketClient.WriteStream.WriteAsync(data, 0, amountToSend);
        }
    }
}
