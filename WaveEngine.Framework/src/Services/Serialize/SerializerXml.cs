/*
 * Writes and reads objects with XmlSerializer and caches one instance per root type. Unlike the
 * data contract and JSON serializers it gets no known-type list, so output follows XmlSerializer's
 * own attributes and public members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WaveEngine.Framework.Services.Serialize
{
    public class SerializerXml : ISerializer
    {
        static Dictionary<Type, ISerializer> serializersCache = new Dictionary<Type, ISerializer>();
        /// <summary>
        /// Only the XML declaration is dropped; output is not indented, unlike
        /// SerializerDataContract.
        /// </summary>
        static XmlWriterSettings xmlSettings = new XmlWriterSettings() { OmitXmlDeclaration = true };
        XmlSerializer serializer;

        private SerializerXml(Type type)
        {
            this.serializer = new XmlSerializer(type);
        }

        public static ISerializer GetSerializer<T>()
        {
            ISerializer result;
            if (!serializersCache.TryGetValue(typeof(T), out result))
            {
                result = new SerializerXml(typeof(T));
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
            // Disposing the writer flushes the output to the stream before Serialize returns.
            using (XmlWriter xmlWriter = XmlWriter.Create(stream, xmlSettings))
            {
                this.serializer.Serialize(xmlWriter, obj);
            }
        }

        public Object Deserialize(Stream stream)
        {
            return serializer.Deserialize(stream); 
        }
    }
}
