namespace WaveEngine.Common.Graphics
{
    using Helpers;
    using WaveEngine.Common.Math;

    /// <summary>
    /// Defines the morph target information.
    /// </summary>
    public struct MorphTargetSlot
    {
        /// <summary>
        /// The vertex buffer of the morph target.
        /// </summary>
        public VertexBuffer VertexBuffer;

        /// <summary>
        /// The sparse index buffer of the morph target.
        /// </summary>
        public IndexBuffer SparseIndexBuffer;

        /// <summary>
        /// The bounding box.
        /// </summary>
        public BoundingBox? BoundingBox;

        /// <summary>
        /// Checks if the vertex information of the morph target is compatible with the original mesh.
        /// </summary>
        /// <param name="referenceVertexBuffer">The vertex buffer of the original mesh.</param>
        /// <returns>True, if the morph target is compatible; false, otherwise.</returns>
        public bool CheckCompatibility(VertexBuffer referenceVertexBuffer)
        {
            // Check vertex buffer size
            if (this.SparseIndexBuffer == null && this.VertexBuffer.VertexCount != referenceVertexBuffer.VertexCount)
            {
                // A dense target, with no sparse index buffer, must supply one vertex per
                // reference vertex. With a sparse index buffer the two counts may differ.
                return false;
            }

            // Check vertex buffer attributes
            foreach (var element in this.VertexBuffer.VertexBufferFormat.VertexElements)
            {
                // Every attribute usage in the target must also exist in the reference, which may
                // carry extra usages. Only the usage is matched, not element format or offset.
                if (referenceVertexBuffer.VertexBufferFormat.FindVertexElementIndexByUsage(element.Usage) < 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
