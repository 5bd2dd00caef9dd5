namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Data type of a vertex element.
    /// </summary>
    public enum VertexElementFormat
    {
        /// <summary>
        /// One float, 4 bytes.
        /// </summary>
        Single = 0,

        /// <summary>
        /// Two floats, 8 bytes.
        /// </summary>
        Vector2 = 1,

        /// <summary>
        /// Three floats, 12 bytes.
        /// </summary>
        Vector3 = 2,

        /// <summary>
        /// Four floats, 16 bytes.
        /// </summary>
        Vector4 = 3,

        /// <summary>
        /// A packed color, four bytes.
        /// </summary>
        Color = 4,

        /// <summary>
        /// Four unsigned bytes.
        /// </summary>
        Byte4 = 5,
    }
}
