namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Meaning of a vertex element. Shader attributes are named after the usage and its index,
    /// e.g. "TextureCoordinate0".
    /// </summary>
    public enum VertexElementUsage
    {
        /// <summary>
        /// Vertex position.
        /// </summary>
        Position = 0,

        /// <summary>
        /// Vertex normal.
        /// </summary>
        Normal = 1,

        /// <summary>
        /// Vertex color.
        /// </summary>
        Color = 2,

        /// <summary>
        /// Texture coordinate.
        /// </summary>
        TextureCoordinate = 3,

        /// <summary>
        /// Vertex tangent.
        /// </summary>
        Tangent = 4,

        /// <summary>
        /// Vertex binormal.
        /// </summary>
        Binormal = 5,

        /// <summary>
        /// Indices of the joints that move the vertex.
        /// </summary>
        BlendIndices = 6,

        /// <summary>
        /// Weights of the joints that move the vertex.
        /// </summary>
        BlendWeight = 7,
    }
}
