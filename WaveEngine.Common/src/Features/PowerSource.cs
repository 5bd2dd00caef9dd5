namespace WaveEngine.Common.Features
{
    /// <summary>
    /// Where the device takes its power from.
    /// </summary>
    public enum PowerSource
    {
        /// <summary>
        /// The battery.
        /// </summary>
        Battery,

        /// <summary>
        /// The charger, the device being plugged in.
        /// </summary>
        BatteryCharger,
    }
}
