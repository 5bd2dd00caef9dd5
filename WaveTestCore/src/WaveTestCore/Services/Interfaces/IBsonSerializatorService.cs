using System;

namespace WaveTestCore.Services.Interfaces
{
    /// <summary>
    /// Binary counterpart to the JSON serializer.
    /// </summary>
    public interface IBsonSerializatorService
    {
        /// <summary>
        /// Serializes an object as a BSON binary
        /// </summary>
        /// <typeparam name="T">Object Type</typeparam>
        byte[] Serialize<T>(T obj);

        /// <summary>
        /// Deserializes a BSON binary and returns an object
        /// </summary>
        /// <typeparam name="T">Object Type</typeparam>
        T Deserialize<T>(byte[] bytes);

        /// <summary>
        /// Non-generic overload for when the type is known only at run time.
        /// </summary>
        object Deserialize(byte[] bytes, Type type);
    }
}
