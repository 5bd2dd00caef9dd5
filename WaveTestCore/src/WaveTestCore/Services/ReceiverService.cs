/*
 * Reads framed messages from the shared socket: a 4-byte type id, a 4-byte payload length, then
 * the BSON payload, with the integers decoded in the host's byte order by BitConverter. The id
 * selects a type from a table built at construction, and the payload is deserialized to that type.
 * Reads loop in chunks of at most 8192 bytes until the full count arrives, optionally reporting
 * percentage progress to the beacon service.
 */
using Sockets.Plugin.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEngine.Adapter;
using WaveTestCore.Messages;
using WaveTestCore.Messages.Interfaces;
using WaveTestCore.Services.Interfaces;

namespace WaveTestCore.Services
{
    public class ReceiverService : IReceiverService
    {
        private const int BufferSize = 8192;

        private readonly ITcpSocketClient socketClient;
        private readonly IBsonSerializatorService bsonSerializer;
        private readonly IBeaconService beaconService;
        /// <summary>
        /// Maps each MessageId to its concrete message type. It is filled once per instance.
        /// </summary>
        private readonly Dictionary<int, Type> availableTypes;

        public ReceiverService(ITcpSocketClient socketClient, IBsonSerializatorService bsonSerializer, IBeaconService beaconService)
        {
            this.bsonSerializer = bsonSerializer;
            this.socketClient = socketClient;
            this.beaconService = beaconService;
            this.availableTypes = InitializeAvailableMessageTypes();
        }

        public async Task<IMessage> ReadMsg(bool reportProgress)
        {
            // The read order of type, length and payload must match SenderService.SendMsg, which
            // writes the same three parts in that order.
            var type = await this.ReadType();
            var typeInt = BitConverter.ToInt32(type, 0);
            var length = await ReadLength();
            var numBytes = BitConverter.ToInt32(length, 0);
            var data = await ReadData(numBytes, reportProgress);

            Type typeToDecompose = InferTypeToDeserialize(typeInt);
            return bsonSerializer.Deserialize(data, typeToDecompose) as IMessage;
        }

        private Type InferTypeToDeserialize(int typeInt)
        {
            // An id with no registered type throws KeyNotFoundException.
            return availableTypes[typeInt];
        }

        //It could be done outside the implementation, because it would only be executed once.
        private static Dictionary<int, Type> InitializeAvailableMessageTypes()
        {
            var dict = new Dictionary<int, Type>();
            var type = typeof(IMessage);

            // Every match needs a public parameterless constructor, because
            // Activator.CreateInstance builds one instance just to ask it for its id.
            foreach (var consumer in AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes()).Where(p => type.IsAssignableFrom(p) && !p.IsInterface))
            {
                var message = (IMessage)Activator.CreateInstance(consumer);
                // Add throws ArgumentException when two message types report the same id, so ids
                // must be unique.
                dict.Add(message.MessageId(), consumer);
            }

            return dict;
        }

        private async Task<byte[]> ReadType()
        {
            return await ReadData(sizeof(int));
        }

        private async Task<byte[]> ReadLength()
        {
            return await ReadData(sizeof(int));
        }

        private async Task<byte[]> ReadData(int numBytes, bool reportProgress = false)
        {
            if (numBytes < 0)
                throw new InvalidOperationException("Unable to read the number of bytes requested");

            var readSoFar = 0;
            // The buffer is no larger than the biggest chunk that will be requested: 8192 for a
            // 20000-byte payload, 4 for a 4-byte prefix.
            byte[] chunkBuffer = new byte[Math.Min(BufferSize, numBytes)];
            using (var dataStream = new MemoryStream())
            {
                do
                {
                    int bytesRemaining = numBytes - readSoFar;
                    int bytesToRead = Math.Min(BufferSize, bytesRemaining);
                    // ReadAsync may return fewer bytes than requested, and the loop keeps going.
                    // For example, 20000 bytes arrive as 8192, 8192 and 3616 when each read fills
                    // its request.
                    int read = await socketClient.ReadStream.ReadAsync(chunkBuffer, 0, bytesToRead);
                    // A zero-byte read means the stream ended before the promised count, which is
                    // reported as an exception.
                    if (read > 0)
                    {
                        dataStream.Write(chunkBuffer, 0, read);
                        readSoFar += read;
                    }
                    else
                        throw new InvalidOperationException("Unable to read the number of bytes requested");

                    if (reportProgress)
                    {
                        this.ReportProgress(numBytes, readSoFar);
                    }

                } while (readSoFar < numBytes);

                return dataStream.ToArray();
            }
        }

        private void ReportProgress(int numBytes, int readSoFar)
        {
            // For example, 8192 of 20000 bytes gives 40.96.
            var percentage = ((float)readSoFar / (float)numBytes) * 100;
            beaconService.WritePercentage(percentage);
        }
    }
}
