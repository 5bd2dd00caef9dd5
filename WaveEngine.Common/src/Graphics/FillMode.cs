namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// How triangles are filled when rendered.
    /// </summary>
    public enum FillMode
    {
        /// <summary>
        /// Triangles are filled.
        /// </summary>
        Solid = 0,

        /// <summary>
        /// Only the triangle edges are drawn.
        /// </summary>
        Wireframe = 1,
    }
}
