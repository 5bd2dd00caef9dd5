namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Layout of the vertices of a vertex buffer. Two formats with the same elements are equal.
    /// </summary>
    public class VertexBufferFormat
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VertexBufferFormat"/> class. The stride is
        /// the sum of the element sizes, so the elements must be packed without gaps.
        /// </summary>
        /// <param name="vertexElements">The vertex elements.</param>
        public VertexBufferFormat(params VertexElementProperties[] vertexElements)
        {
            this.VertexElements = vertexElements;

            int stride = 0;
            for (int i = 0; i < vertexElements.Length; i++)
            {
                stride += vertexElements[i].Size;
            }

            this.Stride = stride;
        }

        /// <summary>
        /// Gets the vertex elements.
        /// </summary>
        public VertexElementProperties[] VertexElements { get; private set; }

        /// <summary>
        /// Gets the size of a vertex in bytes.
        /// </summary>
        public int Stride { get; private set; }

        /// <summary>
        /// Finds the first element with a usage.
        /// </summary>
        /// <param name="usage">The usage.</param>
        /// <returns>The index of the element, or -1 if there is none.</returns>
        public int FindVertexElementIndexByUsage(VertexElementUsage usage)
        {
            for (int i = 0; i < this.VertexElements.Length; i++)
            {
                if (this.VertexElements[i].Usage == usage)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Finds the element with a usage and a usage index.
        /// </summary>
        /// <param name="usage">The usage.</param>
        /// <param name="usageIndex">The usage index.</param>
        /// <returns>The index of the element, or -1 if there is none.</returns>
        public int FindVertexElementIndexByUsage(VertexElementUsage usage, int usageIndex)
        {
            for (int i = 0; i < this.VertexElements.Length; i++)
            {
                if (this.VertexElements[i].Usage == usage && this.VertexElements[i].UsageIndex == usageIndex)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            VertexBufferFormat other = obj as VertexBufferFormat;
            if (other == null || other.VertexElements.Length != this.VertexElements.Length)
            {
                return false;
            }

            for (int i = 0; i < this.VertexElements.Length; i++)
            {
                VertexElementProperties a = this.VertexElements[i];
                VertexElementProperties b = other.VertexElements[i];
                if (a.Offset != b.Offset || a.Format != b.Format || a.Usage != b.Usage || a.UsageIndex != b.UsageIndex)
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = this.Stride;
                for (int i = 0; i < this.VertexElements.Length; i++)
                {
                    VertexElementProperties element = this.VertexElements[i];
                    hash = (hash * 397) ^ element.Offset;
                    hash = (hash * 397) ^ (int)element.Format;
                    hash = (hash * 397) ^ (int)element.Usage;
                    hash = (hash * 397) ^ element.UsageIndex;
                }

                return hash;
            }
        }
    }
}
