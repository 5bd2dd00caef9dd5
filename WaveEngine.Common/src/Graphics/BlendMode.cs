namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Blend presets of a render state.
    /// </summary>
    public enum BlendMode
    {
        /// <summary>
        /// No blending, the source replaces the destination.
        /// </summary>
        None = 0,

        /// <summary>
        /// Alpha blending.
        /// </summary>
        AlphaBlend = 1,

        /// <summary>
        /// Additive blending.
        /// </summary>
        Additive = 2,
    }
}
