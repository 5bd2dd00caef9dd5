namespace WaveEngine.Common.Math
{
    /// <summary>
    /// How one bounding volume lies against another.
    /// </summary>
    public enum ContainmentType
    {
        /// <summary>
        /// The volumes do not touch.
        /// </summary>
        Disjoint,

        /// <summary>
        /// One volume holds the other whole.
        /// </summary>
        Contains,

        /// <summary>
        /// The volumes overlap in part.
        /// </summary>
        Intersects,
    }
}
