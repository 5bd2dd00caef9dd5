namespace WaveEngine.Common.Features
{
    /// <summary>
    /// Charge status of the battery.
    /// </summary>
    public enum BatteryStatus
    {
        /// <summary>
        /// The status cannot be read.
        /// </summary>
        Unknown,

        /// <summary>
        /// The device has no battery.
        /// </summary>
        NotPresent,

        /// <summary>
        /// The battery is charging.
        /// </summary>
        Charging,

        /// <summary>
        /// The battery is discharging.
        /// </summary>
        Discharging,
    }
}
