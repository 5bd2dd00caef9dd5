/*
 * Writes and reads objects as data contract XML, keeping one serializer per root type in a static
 * cache that GetSerializer fills on first request. Each serializer is built once with the data
 * contract types from SerializationUtils as known types. Those types can then appear where a
 * member is declared with a base type. The set stays fixed until CleanCache drops the cached
 * instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace WaveEngine.Framework.Services.Serialize
{
    public class SerializerDataContract : ISerializer
    {
        static Dictionary<Type, ISerializer> serializersCache = new Dictionary<Type, ISerializer>();
        static XmlWriterSettings xmlSettings = new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true, NamespaceHandling = NamespaceHandling.OmitDuplicates };

        DataContractSerializer serializer;

        private SerializerDataContract(Type type)
        {
            // Interfaces are left out, because this overload asks SerializationUtils for types
            // without them.
            var knownTypes = SerializationUtils.GetWaveEngineTypes();
            this.serializer = new DataContractSerializer(type, knownTypes);
        }

        public static ISerializer GetSerializer<T>()
        {
            ISerializer result;
            if (!serializersCache.TryGetValue(typeof(T), out result))
            {
                result = new SerializerDataContract(typeof(T));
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
            // Disposing the writer flushes it, and with CloseOutput left at its default the
            // caller's stream stays open.
            using (XmlWriter xmlWriter = XmlWriter.Create(stream, xmlSettings))
            {
                this.serializer.WriteObject(xmlWriter, obj);
            }
        }

        public Object Deserialize(Stream stream)
        {
            return serializer.ReadObject(stream); 
        }
    }
}
