namespace WaveEngine.Components.Lines
{
    /// <summary>
    /// The shape a line component draws through its points.
    /// </summary>
    public enum LineType
    {
        /// <summary>
        /// A polyline through the points, in order.
        /// </summary>
        Line,

        /// <summary>
        /// Cubic Bézier curves: the first point, then two control points and an end point for
        /// each curve, which starts where the one before it ends.
        /// </summary>
        Bezier,

        /// <summary>
        /// A closed polyline through the points.
        /// </summary>
        Polygon,

        /// <summary>
        /// A rectangle in the XY plane with two opposite corners at the first two points.
        /// </summary>
        Rectangle,

        /// <summary>
        /// A circular arc around the first point, from the second point to the direction of the
        /// third, the shorter way round.
        /// </summary>
        Arc,
    }
}
