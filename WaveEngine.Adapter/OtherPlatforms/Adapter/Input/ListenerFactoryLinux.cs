/*
 * Listener factory whose constructor fills the inherited accelerometer, compass and gyroscope
 * listener fields with new instances when it is created.
 */
using WaveEngine.Common.Input;
using WaveEngine.Common.Math;

namespace WaveEngine.Adapter.Input
{
    class ListenerFactoryLinux : ListenerFactory
    {
        public ListenerFactoryLinux()
        {
            accelerometerListener = new AccelerometerListener();
            compassListener = new CompassListener();
            gyroscopeListener = new GyroscopeListener();
        }
    }
}
