namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Depth bias presets of a render state.
    /// </summary>
    public enum DepthBias
    {
        /// <summary>
        /// No depth bias.
        /// </summary>
        None = 0,
    }
}
