namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Represents a index buffer data on GPU with dynamic access policy. Implements a subtype of
    /// the <see cref="IndexBuffer"/> class, specific to be used with Dynamic Buffers,
    /// Efficient buffer object that can be updated and locked in multi-threaded scenarios.
    /// </summary>
    public class DynamicIndexBuffer : IndexBuffer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicIndexBuffer"/> class, specifying
        /// the index buffer elements.
        /// </summary>
        /// <param name="indices">The index buffer elements.</param>
        public DynamicIndexBuffer(ushort[] indices)
            : base(indices)
        {
        }
    }
}
