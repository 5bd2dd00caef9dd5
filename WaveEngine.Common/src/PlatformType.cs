namespace WaveEngine.Common
{
    /// <summary>
    /// Platform types.
    /// </summary>
    public enum PlatformType
    {
        /// <summary>
        /// Undefined platform.
        /// </summary>
        Undefined,

        /// <summary>
        /// Windows platform.
        /// </summary>
        Windows,

        /// <summary>
        /// Android platform.
        /// </summary>
        Android,

        /// <summary>
        /// iOS mobile platform.
        /// </summary>
        iOS,

        /// <summary>
        /// Linux platform.
        /// </summary>
        Linux,

        /// <summary>
        /// MacOS platform.
        /// </summary>
        MacOS,

        /// <summary>
        /// UWP platform.
        /// </summary>
        UWP,

        /// <summary>
        /// Web platform.
        /// </summary>
        Web,

        /// <summary>
        /// MacOS platform, by its short name.
        /// </summary>
        Mac = MacOS,

        /// <summary>
        /// UWP platform, by its Windows Phone name.
        /// </summary>
        WindowsPhone = UWP,
    }
}
