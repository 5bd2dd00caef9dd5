using WaveEngine.Common.Input;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// The accelerometer sensor, over the listener of the platform.
    /// </summary>
    internal class Accelerometer : Sensor, IAccelerometer
    {
        private AccelerometerState state;

        private readonly IAccelerometerListener accelerometerListener;

        public Accelerometer(IAccelerometerListener accelerometerListener) : base(accelerometerListener)
        {
            this.accelerometerListener = accelerometerListener;
            state = new AccelerometerState();
        }

        /// <summary>
        /// Reads the current state from the listener.
        /// </summary>
        /// <returns>The accelerometer state.</returns>
        public AccelerometerState GetState()
        {
            state = accelerometerListener.GetState();
            return state;
        }
    }
}
