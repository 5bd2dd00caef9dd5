/*
 * Places this platform's accelerometer, compass, gyroscope and motion-sensor listeners into the
 * base factory's fields when the factory is constructed.
 */
using WaveEngine.Common.Input;
namespace WaveEngine.Adapter.Input
{
	class ListenerFactoryWindows : ListenerFactory
	{
		public ListenerFactoryWindows()
		{
			accelerometerListener = new AccelerometerListener();
			compassListener = new CompassListener();
			gyroscopeListener = new GyroscopeListener();
			motionSensorListener = new MotionSensorListener();
		}
	}
}
