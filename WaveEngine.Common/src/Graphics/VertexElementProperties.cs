namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// One element of a vertex: where it lies, its data type and its meaning.
    /// </summary>
    public struct VertexElementProperties
    {
        /// <summary>
        /// Byte offset of the element from the start of the vertex.
        /// </summary>
        public int Offset;

        /// <summary>
        /// Data type of the element.
        /// </summary>
        public VertexElementFormat Format;

        /// <summary>
        /// Meaning of the element.
        /// </summary>
        public VertexElementUsage Usage;

        /// <summary>
        /// Index among the elements with the same usage, e.g. 1 for a second texture coordinate.
        /// </summary>
        public int UsageIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="VertexElementProperties"/> struct.
        /// </summary>
        /// <param name="offset">The byte offset.</param>
        /// <param name="format">The data type.</param>
        /// <param name="usage">The meaning.</param>
        /// <param name="usageIndex">The usage index.</param>
        public VertexElementProperties(int offset, VertexElementFormat format, VertexElementUsage usage, int usageIndex)
        {
            this.Offset = offset;
            this.Format = format;
            this.Usage = usage;
            this.UsageIndex = usageIndex;
        }

        /// <summary>
        /// Gets the size of the element in bytes.
        /// </summary>
        public int Size
        {
            get
            {
                switch (this.Format)
                {
                    case VertexElementFormat.Vector2:
                        return 8;
                    case VertexElementFormat.Vector3:
                        return 12;
                    case VertexElementFormat.Vector4:
                        return 16;
                    default:
                        // Single, Color and Byte4 take four bytes.
                        return 4;
                }
            }
        }
    }
}
