namespace WaveEngine.Framework.Models.Assets
{
    /// <summary>
    /// Texture packer masks.
    /// </summary>
    public enum TexturePackerMask
    {
        /// <summary>
        /// None.
        /// </summary>
        None,

        /// <summary>
        /// Texture packer.
        /// </summary>
        TexturePacker,
    }
}
