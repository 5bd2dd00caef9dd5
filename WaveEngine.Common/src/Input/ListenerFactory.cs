namespace WaveEngine.Common.Input
{
    /// <summary>
    /// Gives the platform's sensor listeners. A platform factory fills the fields in its
    /// constructor; a listener it leaves null stands for a sensor the platform does not have.
    /// </summary>
    public abstract class ListenerFactory
    {
        /// <summary>
        /// The accelerometer listener.
        /// </summary>
        protected IAccelerometerListener accelerometerListener;

        /// <summary>
        /// The compass listener.
        /// </summary>
        protected ICompassListener compassListener;

        /// <summary>
        /// The gyroscope listener.
        /// </summary>
        protected IGyroscopeListener gyroscopeListener;

        /// <summary>
        /// The motion sensor listener.
        /// </summary>
        protected IMotionSensorListener motionSensorListener;

        /// <summary>
        /// Gets the accelerometer listener.
        /// </summary>
        /// <returns>The listener, or null.</returns>
        public IAccelerometerListener GetAccelerometerListener()
        {
            return this.accelerometerListener;
        }

        /// <summary>
        /// Gets the compass listener.
        /// </summary>
        /// <returns>The listener, or null.</returns>
        public ICompassListener GetCompassListener()
        {
            return this.compassListener;
        }

        /// <summary>
        /// Gets the gyroscope listener.
        /// </summary>
        /// <returns>The listener, or null.</returns>
        public IGyroscopeListener GetGyroscopeListener()
        {
            return this.gyroscopeListener;
        }

        /// <summary>
        /// Gets the motion sensor listener.
        /// </summary>
        /// <returns>The listener, or null.</returns>
        public IMotionSensorListener GetMotionSensorListener()
        {
            return this.motionSensorListener;
        }
    }
}
