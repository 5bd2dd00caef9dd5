namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// How the weighted source and destination colors are combined.
    /// </summary>
    public enum BlendOperation
    {
        /// <summary>
        /// Source plus destination.
        /// </summary>
        Add = 0,

        /// <summary>
        /// Source minus destination.
        /// </summary>
        Substract = 1,

        /// <summary>
        /// Destination minus source.
        /// </summary>
        ReverseSubstract = 2,

        /// <summary>
        /// The smaller of source and destination.
        /// </summary>
        Min = 3,

        /// <summary>
        /// The larger of source and destination.
        /// </summary>
        Max = 4,
    }
}
