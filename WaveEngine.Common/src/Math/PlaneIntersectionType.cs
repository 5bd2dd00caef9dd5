namespace WaveEngine.Common.Math
{
    /// <summary>
    /// Where a bounding volume lies against a <see cref="Plane"/>.
    /// </summary>
    public enum PlaneIntersectionType
    {
        /// <summary>
        /// Wholly on the side the normal points to.
        /// </summary>
        Front,

        /// <summary>
        /// Wholly on the side opposite the normal.
        /// </summary>
        Back,

        /// <summary>
        /// Crossed by the plane.
        /// </summary>
        Intersecting,
    }
}
