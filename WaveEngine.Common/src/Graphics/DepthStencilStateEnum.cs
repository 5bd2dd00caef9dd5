namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Depth presets of a render layer.
    /// </summary>
    public enum DepthStencilStateEnum
    {
        /// <summary>
        /// <see cref="DepthStencilStates.Write"/>: depth is tested and written.
        /// </summary>
        Default = 0,

        /// <summary>
        /// <see cref="DepthStencilStates.Read"/>: depth is tested but not written.
        /// </summary>
        DepthRead = 1,
    }
}
