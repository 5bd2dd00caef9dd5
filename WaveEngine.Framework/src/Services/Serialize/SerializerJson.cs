/*
 * Writes and reads objects as JSON through the data contract JSON serializer. One instance per
 * root type is cached statically, built with the SerializationUtils data contract types as known
 * types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using WaveEngine.Framework.Services.Serialize;

namespace WaveEngine.Framework.Services.Serialize
{
    public class SerializerJson : ISerializer
    {
        static private Dictionary<Type, ISerializer> serializersCache = new Dictionary<Type, ISerializer>();
        DataContractJsonSerializer serializer;

        private SerializerJson(Type type)
        {
            // The known-type list is taken once here, so types from assemblies registered later
            // are only seen after CleanCache.
            var knownTypes = SerializationUtils.GetWaveEngineTypes();
            this.serializer = new DataContractJsonSerializer(type, knownTypes);
        }

        public static ISerializer GetSerializer<T>()
        {
            ISerializer result;
            if (!serializersCache.TryGetValue(typeof(T), out result))
            {
                result = new SerializerJson(typeof(T));
                serializersCache.Add(typeof(T), result);
            }

            return result;
        }

        /// <summary>
        /// Cleans the cache.
        /// </summary>
        public static void CleanCache()
        {
            serializersCache.Clear();
        }

        public void Serialize(Stream stream, Object obj)
        {
            // Writes straight to the stream with no XmlWriter, so the XML settings of the other
            // serializers do not apply.
            this.serializer.WriteObject(stream, obj);
        }

        public Object Deserialize(Stream stream)
        {
            return serializer.ReadObject(stream);
        }
    }
}
