/*
 * Implements the vibration feature as a no-op; StartVibrate ignores its duration.
 */
using WaveEngine.Common.Features;

namespace WaveEngine.Adapter.Features
{
    public class Vibrate : IVibrate
    {
        public void StartVibrate(int milliseconds)
        {
        }
    }
}
