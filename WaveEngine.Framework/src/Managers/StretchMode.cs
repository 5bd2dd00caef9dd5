namespace WaveEngine.Framework.Managers
{
    /// <summary>
    /// Stretch modes.
    /// </summary>
    public enum StretchMode
    {
        /// <summary>
        /// Fill.
        /// </summary>
        Fill,

        /// <summary>
        /// Uniform.
        /// </summary>
        Uniform,

        /// <summary>
        /// Uniform to fill.
        /// </summary>
        UniformToFill,
    }
}
