/*
 * Wraps DataContractSerializer behind ISerializer and keeps one instance per type in a static
 * cache shared across threads. GetSerializer returns a cached instance or builds one under a lock
 * on a miss, and CleanCache empties the cache so that later calls build fresh instances. Each
 * instance writes XML through an XmlWriter that uses shared settings and reads input back with the
 * serializer's own reader.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using WaveEngine.Common;

namespace WaveEngine.Common.Serialization
{
    public class SerializerDataContract : ISerializer
    {
        /// <summary>
        /// Static, so every caller asking for the same Type gets the same instance until CleanCache
        /// runs.
        /// </summary>
        private static ConcurrentDictionary<Type, ISerializer> serializersCache = new ConcurrentDictionary<Type, ISerializer>();

        /// <summary>
        /// Output is indented with no XML declaration, and namespace declarations already in scope
        /// from an outer element are not repeated.
        /// </summary>
        private static XmlWriterSettings xmlSettings = new XmlWriterSettings()
        {
            Indent = true,
            OmitXmlDeclaration = true,
            NamespaceHandling = NamespaceHandling.OmitDuplicates,
        };

        private DataContractSerializer serializer;

        public static ISerializer GetSerializer<T>()
        {
            return GetSerializer(typeof(T));
        }

        /// <summary>
        /// A null type throws ArgumentNullException from the dictionary lookup.
        /// </summary>
        public static ISerializer GetSerializer(Type type)
        {
            ISerializer serializer;

            // The lookup outside the lock keeps the common cached case lock-free; the second
            // lookup inside the lock stops two threads from both building a serializer for the same
            // type.
            if (!serializersCache.TryGetValue(type, out serializer))
            {
                lock (serializersCache)
                {
                    if (!serializersCache.TryGetValue(type, out serializer))
                    {
                        serializer = new SerializerDataContract(type);
                        serializersCache.TryAdd(type, serializer);
                    }
                }
            }

            return serializer;
        }

        public static void CleanCache()
        {
            // Takes the same lock as the build path, so a clear cannot fall between the locked
            // lookup and the add.
            lock (serializersCache)
            {
                serializersCache.Clear();
            }
        }

        private SerializerDataContract(Type type)
        {
            // SerializationUtils.WaveEngineTypes is passed as the known-types list, so those types
            // can appear where the declared member type is a base type or object.
            this.serializer = new DataContractSerializer(type, SerializationUtils.WaveEngineTypes);
        }

        public void Serialize(Stream stream, object obj)
        {
            // Disposing the writer at the end of the using block flushes the XML into the stream
            // before the method returns.
            using (XmlWriter xmlWriter = XmlWriter.Create(stream, SerializerDataContract.xmlSettings))
            {
                this.serializer.WriteObject(xmlWriter, obj);
            }
        }

        public object Deserialize(Stream stream)
        {
            // Reads straight from the stream, so xmlSettings, which only shape writing, have no
            // effect here.
            return this.serializer.ReadObject(stream);
        }
    }
}
