namespace WaveEngine.Common
{
    /// <summary>
    /// Kind of device the platform runs on.
    /// </summary>
    public enum PlatformFamily
    {
        /// <summary>
        /// Desktop computers.
        /// </summary>
        Desktop,

        /// <summary>
        /// Phones and tablets.
        /// </summary>
        Mobile,
    }
}
