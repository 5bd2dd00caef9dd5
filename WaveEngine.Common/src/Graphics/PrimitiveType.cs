namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// How the indices of a mesh form primitives.
    /// </summary>
    public enum PrimitiveType
    {
        /// <summary>
        /// Every three indices form a triangle.
        /// </summary>
        TriangleList = 0,

        /// <summary>
        /// Each index after the first two forms a triangle with the two before it.
        /// </summary>
        TriangleStrip = 1,

        /// <summary>
        /// Every two indices form a line.
        /// </summary>
        LineList = 2,

        /// <summary>
        /// Each index after the first forms a line with the one before it.
        /// </summary>
        LineStrip = 3,

        /// <summary>
        /// Every index is a point.
        /// </summary>
        PointList = 4,
    }
}
