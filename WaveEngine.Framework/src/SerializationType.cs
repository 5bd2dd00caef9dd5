namespace WaveEngine.Framework
{
    /// <summary>
    /// Serialization formats.
    /// </summary>
    public enum SerializationType
    {
        /// <summary>
        /// Data contract serialization.
        /// </summary>
        DATACONTRACT,

        /// <summary>
        /// XML serialization.
        /// </summary>
        XML,

        /// <summary>
        /// JSON serialization.
        /// </summary>
        JSON,

        /// <summary>
        /// Protocol buffers serialization.
        /// </summary>
        PROTOBUF,

        /// <summary>
        /// Automatic selection.
        /// </summary>
        AUTO,
    }
}
