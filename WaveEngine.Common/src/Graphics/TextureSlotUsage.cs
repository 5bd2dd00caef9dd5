namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Role of a texture bound to a shader slot.
    /// </summary>
    public enum TextureSlotUsage
    {
        /// <summary>
        /// Diffuse color texture.
        /// </summary>
        Diffuse = 0,

        /// <summary>
        /// Same as <see cref="Diffuse"/>.
        /// </summary>
        DIFFUSE = Diffuse,
    }
}
