namespace WaveEngine.Common.Input
{
    /// <summary>
    /// Interface to vibrate/shake device
    /// </summary>
    public interface IVibrate
    {
        /// <summary>
        /// Start the vibration/shaking
        /// </summary>
        /// <param name="milliseconds">Duration of the vibration in milliseconds</param>
        void StartVibrate(int milliseconds = 500);
    }
}
