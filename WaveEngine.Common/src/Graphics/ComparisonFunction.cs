namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Comparison used by depth, stencil and comparison sampler tests.
    /// </summary>
    public enum ComparisonFunction
    {
        /// <summary>
        /// The test never passes.
        /// </summary>
        Never = 0,

        /// <summary>
        /// Passes when the source is less than the destination.
        /// </summary>
        Less = 1,

        /// <summary>
        /// Passes when the source equals the destination.
        /// </summary>
        Equal = 2,

        /// <summary>
        /// Passes when the source is less than or equal to the destination.
        /// </summary>
        LessEqual = 3,

        /// <summary>
        /// Passes when the source is greater than the destination.
        /// </summary>
        Greater = 4,

        /// <summary>
        /// Passes when the source differs from the destination.
        /// </summary>
        NotEqual = 5,

        /// <summary>
        /// Passes when the source is greater than or equal to the destination.
        /// </summary>
        GreaterEqual = 6,

        /// <summary>
        /// The test always passes.
        /// </summary>
        Always = 7,
    }
}
