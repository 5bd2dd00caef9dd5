namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Blend factor applied to the source or the destination color.
    /// </summary>
    public enum Blend
    {
        /// <summary>
        /// (0, 0, 0, 0).
        /// </summary>
        Zero = 0,

        /// <summary>
        /// (1, 1, 1, 1).
        /// </summary>
        One = 1,

        /// <summary>
        /// The source color.
        /// </summary>
        SourceColor = 2,

        /// <summary>
        /// One minus the source color.
        /// </summary>
        InverseSourceColor = 3,

        /// <summary>
        /// The source alpha.
        /// </summary>
        SourceAlpha = 4,

        /// <summary>
        /// One minus the source alpha.
        /// </summary>
        InverseSourceAlpha = 5,

        /// <summary>
        /// The destination alpha.
        /// </summary>
        DestinationAlpha = 6,

        /// <summary>
        /// One minus the destination alpha.
        /// </summary>
        InverseDestinationAlpha = 7,

        /// <summary>
        /// The destination color.
        /// </summary>
        DestinationColor = 8,

        /// <summary>
        /// One minus the destination color.
        /// </summary>
        InverseDestinationColor = 9,

        /// <summary>
        /// The source alpha clamped to one minus the destination alpha.
        /// </summary>
        SourceAlphaSaturation = 10,

        /// <summary>
        /// The constant blend factor.
        /// </summary>
        BlendFactor = 11,

        /// <summary>
        /// One minus the constant blend factor.
        /// </summary>
        InverseBlendFactor = 12,
    }
}
