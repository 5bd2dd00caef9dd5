namespace WaveEngine.Common.Features
{
    /// <summary>
    /// Vibrates the device.
    /// </summary>
    public interface IVibrate
    {
        /// <summary>
        /// Starts the vibration.
        /// </summary>
        /// <param name="milliseconds">Duration of the vibration in milliseconds.</param>
        void StartVibrate(int milliseconds = 500);
    }
}
