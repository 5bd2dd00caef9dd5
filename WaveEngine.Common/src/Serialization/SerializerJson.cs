using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using WaveEngine.Common;

namespace WaveEngine.Common.Serialization
{
    /// <summary>
    /// Same per-type cache as the data-contract serializer, but writes JSON through
    /// DataContractJsonSerializer.
    /// </summary>
    public class SerializerJson : ISerializer
    {
        /// <summary>
        /// The serializers cache
        /// </summary>
        private static ConcurrentDictionary<Type, ISerializer> serializersCache = new ConcurrentDictionary<Type, ISerializer>();

        /// <summary>
        /// The serializer
        /// </summary>
        private DataContractJsonSerializer serializer;

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <returns>The ISerializer instance</returns>
        public static ISerializer GetSerializer<T>()
        {
            return SerializerJson.GetSerializer(typeof(T));
        }

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <param name="type">The object type.</param>
        /// <returns>The ISerializer instance</returns>
        public static ISerializer GetSerializer(Type type)
        {
            ISerializer serializer;

            // The first lookup skips the lock once the type is cached; the repeat inside the lock
            // keeps two threads that miss together from building two serializers for the same type.
            if (!serializersCache.TryGetValue(type, out serializer))
            {
                lock (serializersCache)
                {
                    if (!serializersCache.TryGetValue(type, out serializer))
                    {
                        serializer = new SerializerJson(type);
                        serializersCache.TryAdd(type, serializer);
                    }
                }
            }

            return serializer;
        }

        /// <summary>
        /// Cleans the cache.
        /// </summary>
        public static void CleanCache()
        {
            lock (serializersCache)
            {
                // Later calls build fresh serializers; instances already handed out keep working
                // with their own DataContractJsonSerializer.
                serializersCache.Clear();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializerJson" /> class.
        /// </summary>
        /// <param name="type">The object type.</param>
        private SerializerJson(Type type)
        {
            // The engine's known types are registered so polymorphic engine members can be written
            // and read back.
            this.serializer = new DataContractJsonSerializer(type, SerializationUtils.WaveEngineTypes);
        }

        /// <summary>
        /// Serializes the specific type stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="obj">The object instance.</param>
        public void Serialize(Stream stream, object obj)
        {
            this.serializer.WriteObject(stream, obj);
        }

        /// <summary>
        /// Deserializes the stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>The object</returns>
        public object Deserialize(Stream stream)
        {
            return this.serializer.ReadObject(stream);
        }
    }
}
