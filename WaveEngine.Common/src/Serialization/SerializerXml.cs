/*
 * Wraps XmlSerializer behind ISerializer with a static per-type cache. GetSerializer returns the
 * cached instance or builds one under a lock when the type is missing, and CleanCache clears the
 * cache so the next request builds anew. Serialize writes through an XmlWriter that omits the XML
 * declaration, and Deserialize reads directly from the stream.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WaveEngine.Common.Serialization
{
    public class SerializerXml : ISerializer
    {
        private static ConcurrentDictionary<Type, ISerializer> serializersCache = new ConcurrentDictionary<Type, ISerializer>();

        private static XmlWriterSettings xmlSettings;

        /// <summary>
        /// Runs once, before the class is first used, so the settings exist before any Serialize
        /// call. Only the declaration is turned off, so output is not indented.
        /// </summary>
        static SerializerXml()
        {
            xmlSettings = new XmlWriterSettings();
            xmlSettings.OmitXmlDeclaration = true;
        }

        private XmlSerializer serializer;

        public static ISerializer GetSerializer<T>()
        {
            return GetSerializer(typeof(T));
        }

        public static ISerializer GetSerializer(Type type)
        {
            ISerializer serializer;

            // A lock-free first lookup covers the cached path; the check repeated under the lock
            // stops a second serializer being built for the type when threads race.
            if (!serializersCache.TryGetValue(type, out serializer))
            {
                lock (serializersCache)
                {
                    if (!serializersCache.TryGetValue(type, out serializer))
                    {
                        serializer = new SerializerXml(type);
                        serializersCache.TryAdd(type, serializer);
                    }
                }
            }

            return serializer;
        }

        public static void CleanCache()
        {
            // Shares the lock with GetSerializer, so clearing cannot interleave with a build that
            // has already checked the cache.
            lock (serializersCache)
            {
                serializersCache.Clear();
            }
        }

        private SerializerXml(Type type)
        {
            // No extra types list is passed here, unlike the constructor of
            // SerializerDataContract.
            this.serializer = new XmlSerializer(type);
        }

        public void Serialize(Stream stream, object obj)
        {
            // Disposing the writer flushes it, so all XML reaches the stream before Serialize
            // returns.
            using (XmlWriter xmlWriter = XmlWriter.Create(stream, xmlSettings))
            {
                this.serializer.Serialize(xmlWriter, obj);
            }
        }

        public object Deserialize(Stream stream)
        {
            return this.serializer.Deserialize(stream);
        }
    }
}
