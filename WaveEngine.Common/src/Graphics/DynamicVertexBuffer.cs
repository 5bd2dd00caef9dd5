namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Represents a vertex buffer data on GPU with dynamic access policy. Implements a subtype of
    /// the <see cref="VertexBuffer"/> class, specific to be used with Dynamic Buffers.
    /// Efficient buffer object that can be updated and locked in multi-threaded scenarios.
    /// </summary>
    public class DynamicVertexBuffer : VertexBuffer
    {
        /// <summary>
        /// Initializes a new DynamicVertexBuffer instance, specifying the vertex format.
        /// </summary>
        /// <param name="format">The vertex buffer format.</param>
        public DynamicVertexBuffer(VertexBufferFormat format)
            : base(format)
        {
        }
    }
}
