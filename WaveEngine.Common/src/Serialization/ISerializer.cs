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
    }
}
