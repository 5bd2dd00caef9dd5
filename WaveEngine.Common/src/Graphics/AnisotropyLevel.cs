namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Maximum anisotropy of texture sampling.
    /// </summary>
    public enum AnisotropyLevel
    {
        /// <summary>
        /// One sample, no anisotropic filtering.
        /// </summary>
        Level1 = 1,

        /// <summary>
        /// Two samples.
        /// </summary>
        Two = 2,
    }
}
