/*
 * Converts objects to and from BSON bytes with one shared Newtonsoft JsonSerializer.
 * ReceiverService and SenderService use it for message payloads.
 */
using System.IO;
using WaveTestCore.Services.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;

namespace WaveTestCore.Services
{
    public class BsonSerializatorService : IBsonSerializatorService
    {
        private JsonSerializer serializer;

        public BsonSerializatorService()
        {
            serializer = new JsonSerializer();
        }

        public T Deserialize<T>(byte[] bytes)
        {
            MemoryStream memoryStream = new MemoryStream(bytes);
            var deserialized = default(T);
            using (BsonDataReader reader = new BsonDataReader(memoryStream))
            {
                deserialized = serializer.Deserialize<T>(reader);
            }
            return deserialized;
        }

        /// <summary>
        /// Non-generic form for callers that choose the target type at run time, such as
        /// ReceiverService mapping message ids to types.
        /// </summary>
        public object Deserialize(byte[] bytes, Type type)
        {
            object deserialized = null;
            using (BsonDataReader reader = new BsonDataReader(new MemoryStream(bytes)))
            {
                deserialized = serializer.Deserialize(reader, type);
            }
            return deserialized;
        }

        public byte[] Serialize<T>(T obj)
        {
            MemoryStream ms = new MemoryStream();
            using (BsonDataWriter writer = new BsonDataWriter(ms))
            {
                serializer.Serialize(writer, obj);
            }
            // ToArray is called after the writer is disposed. Disposing flushes everything the
            // writer buffered, and MemoryStream.ToArray still returns the contents of a closed
            // stream.
            return ms.ToArray();
        }

        
    }
}
