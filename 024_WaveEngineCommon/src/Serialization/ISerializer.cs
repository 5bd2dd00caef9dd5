using System.IO;

namespace WaveEngine.Common.Serialization
{
    /// <summary>
    /// Generic serializer interface.
    /// </summary>
    public interface ISerializer
    {
        /// <summary>
        /// Serializes the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="obj">The object to serialize.</param>
        void Serialize(Stream stream, object obj);

        /// <summary>
        /// Deserializes the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>Deserialized object</returns>
        object Deserialize(Stream stream);

        /// <summary>
        /// Deserializes the specified stream.
        /// </summary>
        /// <typeparam name="T">The type of deserialized object</typeparam>
        /// <param name="stream">The stream.</param>
        /// <param name="existingObject">An instance reference to overwrite.</param>
        /// <returns>
        /// Deserialized object
        /// </returns>
        T DeserializeInto<T>(Stream stream, T existingObject);
    }
}
