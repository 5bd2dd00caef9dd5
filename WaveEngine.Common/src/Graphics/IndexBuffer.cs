namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// 16-bit indices of a mesh. The adapter keeps the native buffer under
    /// <see cref="IndexBufferHandle"/>.
    /// </summary>
    public class IndexBuffer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IndexBuffer"/> class.
        /// </summary>
        /// <param name="indices">The indices.</param>
        public IndexBuffer(ushort[] indices)
        {
            this.Data = indices;
        }

        /// <summary>
        /// Gets or sets the indices.
        /// </summary>
        public ushort[] Data { get; set; }

        /// <summary>
        /// Gets the number of indices.
        /// </summary>
        public int IndexCount
        {
            get
            {
                return this.Data.Length;
            }
        }

        /// <summary>
        /// Gets or sets the handle of the native buffer in the adapter.
        /// </summary>
        public uint IndexBufferHandle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the adapter has created the native buffer.
        /// </summary>
        public bool Bound { get; set; }

        /// <summary>
        /// Gets the number of primitives the indices form.
        /// </summary>
        /// <param name="primitiveType">The primitive type.</param>
        /// <returns>The number of primitives, e.g. 10 for 30 indices of a triangle list.</returns>
        public int GetElementCount(PrimitiveType primitiveType)
        {
            int count = this.IndexCount;
            switch (primitiveType)
            {
                case PrimitiveType.TriangleList:
                    return count / 3;
                case PrimitiveType.TriangleStrip:
                    return count < 3 ? 0 : count - 2;
                case PrimitiveType.LineList:
                    return count / 2;
                case PrimitiveType.LineStrip:
                    return count < 2 ? 0 : count - 1;
                default:
                    return count;
            }
        }
    }
}
