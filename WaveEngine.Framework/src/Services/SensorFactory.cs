namespace WaveEngine.Framework.Services
{
	using System;
	using WaveEngine.Common;
	using WaveEngine.Common.Input;

	/// <summary>
	/// Factory to obtain sensors.
	/// </summary>
	class SensorFactory : ISensorFactory
	{
		/// <summary>
		/// Adapter.
		/// </summary>
		private IAdapter adapter;

		/// <summary>
		/// True to disposed.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="SensorFactory"/> class.
		/// </summary>
		/// <param name="adapter">Adapter.</param>
		public SensorFactory(IAdapter adapter)
		{
			this.adapter = adapter;
		}

		/// <summary>
		/// Gets the accelerometer.
		/// </summary>
		/// <returns>The accelerometer.</returns>
		public IAccelerometer GetAccelerometer()
		{
			// Each call returns a new wrapper with a listener from the adapter's factory; the
			// caller owns it and must dispose it.
			return new Accelerometer(this.adapter.ListenersFactory.GetAccelerometerListener());
		}

		/// <summary>
		/// Gets the compass.
		/// </summary>
		/// <returns>The compass.</returns>
		public ICompass GetCompass()
		{
			return new Compass(this.adapter.ListenersFactory.GetCompassListener());
		}

		/// <summary>
		/// Gets the gyroscope.
		/// </summary>
		/// <returns>The gyroscope.</returns>
		public IGyroscope GetGyroscope()
		{
			return new Gyroscope(this.adapter.ListenersFactory.GetGyroscopeListener());
		}

		/// <summary>
		/// Gets the motion.
		/// </summary>
		/// <returns>The motion.</returns>
		public IMotionSensor GetMotion()
		{
			return new MotionSensor(this.adapter.ListenersFactory.GetMotionSensorListener());
		}

		/// <summary>
		/// Release all resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose the specified disposing.
		/// </summary>
		/// <param name="disposing">If set to <c>true</c> disposing.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					// Disposing the factory disposes the shared adapter. Sensors obtained earlier
					// keep their own listeners, which are disposed separately.
					this.adapter.Dispose();
				}
			}

			// The flag is set even on the finalizer path, so the adapter is released at most once.
			this.disposed = true;
		}
	}
}
