using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace WaveEngine.Framework.Services.Serialize
{
    /// <summary>
    /// Contains a JSON serializer that allows serializing Wave Engine entities.
    /// </summary>
    /// <typeparam name="T">Serialization type</typeparam>
    public class SerializerJson<T> : ISerializer
    {
        /// <summary>
        /// DataContractSerializer
        /// </summary>
        private DataContractJsonSerializer serializer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializerJson{T}" /> class.
        /// </summary>
        public SerializerJson()
        {
            // Same known-type list as the other serializers, so derived engine types round-trip
            // through JSON as well.
            List<System.Type> types = SerializationUtils.GetWaveEngineTypes();

            this.serializer = new DataContractJsonSerializer(typeof(T), types);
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
            // Writes straight to the caller's stream with no buffering and does not close it; the
            // caller keeps ownership of the stream.
            this.serializer.WriteObject(stream, obj);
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
            // Returns object typed as T or a registered known type; callers cast the result
            // themselves.
            return this.serializer.ReadObject(stream);
        }
    }
}
