using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WaveEngine.Framework.Services.Serialize
{
    /// <summary>
    /// Serializer for Xml
    /// </summary>
    /// <typeparam name="T">Serialization type</typeparam>
    public class SerializerXml<T> : ISerializer
    {
        /// <summary>
        /// XML WriterSettings
        /// </summary>
        private static XmlWriterSettings xmlSettings;

        /// <summary>
        /// Xml Serializer
        /// </summary>
        private XmlSerializer serializer;

        /// <summary>
        /// Initializes an instance of the <see cref="SerializerXml{T}"/> class.
        /// </summary>
        static SerializerXml()
        {
            // Only the XML declaration is omitted here; output is not indented, unlike the data
            // contract serializer.
            xmlSettings = new XmlWriterSettings();
            xmlSettings.OmitXmlDeclaration = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializerXml{T}" /> class.
        /// </summary>
        public SerializerXml()
        {
            // XmlSerializer is not given the engine's known types, so only types reachable from T
            // or declared by attributes on it can be written.
            this.serializer = new XmlSerializer(typeof(T));
        }

        /// <summary>
        /// Gets the serializer type.
        /// </summary>
        /// <value>
        /// The serializer type.
        /// </value>
        public System.Type SerializerType
        {
            get
            {
                return typeof(T);
            }
        }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <param name="stream">The stream where the object will be serialized</param>
        /// <param name="obj">The object to be serialized</param>
        public void Serialize(Stream stream, object obj)
        {
            // Disposing the writer flushes it; the caller's stream is left open because
            // CloseOutput is not set.
            using (XmlWriter writer = XmlWriter.Create(stream, xmlSettings))
            {
                this.serializer.Serialize(writer, obj);
            }
        }

        /// <summary>
        /// Deserializes the specified stream
        /// </summary>
        /// <param name="stream">The stream where the object is serialized</param>
        /// <returns>
        /// The deserialized object
        /// </returns>
        public object Deserialize(Stream stream)
        {
            // Reads directly from the stream with no XmlReader, so XML reader settings do not
            // apply to the input.
            return this.serializer.Deserialize(stream);
        }
    }
}
