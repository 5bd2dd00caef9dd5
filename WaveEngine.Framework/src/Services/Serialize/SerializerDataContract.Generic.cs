using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace WaveEngine.Framework.Services.Serialize
{
    /// <summary>
    /// Contains a default serializer that allows serializing Wave Engine entities.
    /// </summary>
    /// <typeparam name="T">Serialization type</typeparam>
    public class SerializerDataContract<T> : ISerializer
    {
        /// <summary>
        /// intermediary buffer between the XmlReader/XmlWritter
        /// </summary>
        public const int BUFFERSIZE = 8388608; //8MB

        /// <summary>
        /// CustomDataContractResolver
        /// </summary>
        private static CustomDataContractResolver dataContractResolver;

        /// <summary>
        /// XML WriterSettings
        /// </summary>
        private static XmlWriterSettings xmlSettings;

        /// <summary>
        /// DataContractSerializer
        /// </summary>
        private DataContractSerializer serializer;

        /// <summary>
        /// Initializes an instance of the <see cref="SerializerDataContract{T}"/> class.
        /// </summary>
        static SerializerDataContract()
        {
            // The resolver and writer settings are shared by every instance of this closed generic
            // type, so they are built once per T.
            dataContractResolver = new CustomDataContractResolver();
            // Indented output keeps each member on its own line, so saved files diff line by line;
            // duplicate namespace declarations are dropped to keep files smaller.
            xmlSettings = new XmlWriterSettings()
            {
                Indent = true, // will generate better diffs
                OmitXmlDeclaration = true,
                NamespaceHandling = NamespaceHandling.OmitDuplicates,
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializerDataContract{T}" /> class.
        /// </summary>
        public SerializerDataContract()
        {
            List<System.Type> types = SerializationUtils.GetWaveEngineTypes();

            this.serializer = new DataContractSerializer(typeof(T), types);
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
            // Writes go through an 8 MB buffer (8388608 bytes = 8 × 1024 × 1024) to cut down small
            // writes on the underlying stream. Disposing the buffer flushes it and also disposes
            // the caller's stream.
            using (BufferedStream bStream = new BufferedStream(stream, BUFFERSIZE))
            {
                // The writer must be disposed before the buffered stream so its pending output is
                // flushed into the buffer first; the nested using blocks keep that order.
                using (XmlWriter writer = XmlWriter.Create(bStream, xmlSettings))
                {
                    this.serializer.WriteObject(writer, obj);
                }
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
            object result;

            // Disposing the buffered stream here also disposes the caller's stream, so it cannot
            // be read again after this call.
            using (BufferedStream bStream = new BufferedStream(stream, BUFFERSIZE))
            {
                // The reader may read ahead up to the buffer size, so data following the object in
                // the stream can be consumed.
                using (XmlReader reader = XmlReader.Create(bStream))
                {
                    result = this.serializer.ReadObject(reader);
                }
            }

            return result;
        }
    }
}
