namespace WaveEngine.Common.Features
{
    /// <summary>
    /// Device features: vibration, battery and network connectivity.
    /// </summary>
    public interface IFeatures
    {
        /// <summary>
        /// Gets the vibration.
        /// </summary>
        IVibrate Vibrate { get; }

        /// <summary>
        /// Gets the battery.
        /// </summary>
        IBattery Battery { get; }

        /// <summary>
        /// Gets the network connectivity.
        /// </summary>
        IConnectivity Connectivity { get; }
    }
}
