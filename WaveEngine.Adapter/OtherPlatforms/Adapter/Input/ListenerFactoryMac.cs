/*
 * Gives the macOS input layer its listener factory by filling the base accelerometer, compass and
 * gyroscope listener fields in the constructor.
 */
using WaveEngine.Common.Input;

namespace WaveEngine.Adapter.Input
{
    internal class ListenerFactoryMac : ListenerFactory
    {
        public ListenerFactoryMac()
        {
            this.accelerometerListener = new AccelerometerListener();
            this.compassListener = new CompassListener();
            this.gyroscopeListener = new GyroscopeListener();
        }
    }
}
