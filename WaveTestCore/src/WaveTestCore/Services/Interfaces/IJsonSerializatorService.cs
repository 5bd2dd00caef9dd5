namespace WaveTestCore.Services.Interfaces
{
    /// <summary>
    /// Objects are written as JSON text; with the flag set, type names are handled during
    /// serialization and deserialization.
    /// </summary>
    public interface IJsonSerializatorService
    {
        /// <summary>
        /// Serializes an object into a JSON string
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        string Serialize<T>(T obj, bool withTypeNameHandling = false);
        
        /// <summary>
        /// Deserializes a JSON string and returns an object
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        T Deserialize<T>(string json, bool withTypeNameHandling = false);
    }
}
