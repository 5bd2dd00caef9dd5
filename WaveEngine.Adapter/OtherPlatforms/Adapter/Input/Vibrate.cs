using WaveEngine.Common.Input;

namespace WaveEngine.Adapter.Input
{
    /// <summary>
    /// Vibration service for hardware without vibration support; all calls are ignored.
    /// </summary>
    public class Vibrate : IVibrate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Vibrate" /> class.
        /// </summary>
        public Vibrate()
        {
        }
        /// <summary>
        /// Starts the vibration
        /// </summary>
        /// <param name="milliseconds">Vibration duration.</param>
        public void StartVibrate(int milliseconds)
        {
        }
    }
}
