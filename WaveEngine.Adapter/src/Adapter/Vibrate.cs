/*
 * Vibration is accepted but ignored here: StartVibrate does nothing.
 */
using WaveEngine.Common.Features;

namespace WaveEngine.Adapter
{
    public class Vibrate : IVibrate
    {
        public void StartVibrate(int milliseconds)
        {
        }
    }
}
