namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Sampler presets of a render state, filter and texture addressing together.
    /// </summary>
    public enum AddressMode
    {
        /// <summary>
        /// Point filtering with clamped texture coordinates.
        /// </summary>
        PointClamp = 0,
    }
}
