namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Depth buffer usage of a render state.
    /// </summary>
    public enum DepthMode
    {
        /// <summary>
        /// No depth test and no depth write.
        /// </summary>
        None = 0,

        /// <summary>
        /// Depth is tested and written.
        /// </summary>
        Default = 1,

        /// <summary>
        /// Depth is tested but not written.
        /// </summary>
        DepthRead = 2,

        /// <summary>
        /// Same as <see cref="DepthRead"/>.
        /// </summary>
        Read = DepthRead,
    }
}
