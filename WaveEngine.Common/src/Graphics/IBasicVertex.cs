namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// A vertex struct that describes its own layout.
    /// </summary>
    public interface IBasicVertex
    {
        /// <summary>
        /// Gets the vertex format.
        /// </summary>
        VertexBufferFormat VertexFormat { get; }
    }
}
