namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Blend presets of a render layer.
    /// </summary>
    public enum BlendStateEnum
    {
        /// <summary>
        /// <see cref="BlendStates.Opaque"/>.
        /// </summary>
        Opaque = 0,

        /// <summary>
        /// <see cref="BlendStates.AlphaBlend"/>.
        /// </summary>
        Alpha = 1,

        /// <summary>
        /// <see cref="BlendStates.Additive"/>.
        /// </summary>
        Additive = 2,

        /// <summary>
        /// <see cref="BlendStates.NonPremultiplied"/>.
        /// </summary>
        NonPremultiplied = 3,
    }
}
