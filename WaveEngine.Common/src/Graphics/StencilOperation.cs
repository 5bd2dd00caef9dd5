namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Operation applied to the stencil buffer.
    /// </summary>
    public enum StencilOperation
    {
        /// <summary>
        /// Keeps the stencil value.
        /// </summary>
        Keep = 0,

        /// <summary>
        /// Sets the stencil value to 0.
        /// </summary>
        Zero = 1,

        /// <summary>
        /// Sets the stencil value to the reference value.
        /// </summary>
        Replace = 2,

        /// <summary>
        /// Increments the stencil value, clamped to the maximum.
        /// </summary>
        IncrementSaturation = 3,

        /// <summary>
        /// Decrements the stencil value, clamped to 0.
        /// </summary>
        DecrementSaturation = 4,

        /// <summary>
        /// Inverts the bits of the stencil value.
        /// </summary>
        Invert = 5,

        /// <summary>
        /// Increments the stencil value.
        /// </summary>
        Increment = 6,

        /// <summary>
        /// Decrements the stencil value.
        /// </summary>
        Decrement = 7,
    }
}
