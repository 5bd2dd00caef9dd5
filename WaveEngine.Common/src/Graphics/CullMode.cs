namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Which triangles are culled, by their winding order.
    /// </summary>
    public enum CullMode
    {
        /// <summary>
        /// No triangle is culled.
        /// </summary>
        None = 0,

        /// <summary>
        /// Triangles with clockwise winding are culled.
        /// </summary>
        CullClockwiseFace = 1,

        /// <summary>
        /// Triangles with counter-clockwise winding are culled.
        /// </summary>
        CullCounterClockwiseFace = 2,

        /// <summary>
        /// Back faces are culled: front faces wind clockwise, so this is
        /// <see cref="CullCounterClockwiseFace"/>.
        /// </summary>
        BackFace = CullCounterClockwiseFace,
    }
}
