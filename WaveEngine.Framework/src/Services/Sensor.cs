namespace WaveEngine.Framework.Services
{
	using System;
	using WaveEngine.Common.Input;

	/// <summary>
	/// Motion Sensor.
	/// </summary>
	class Sensor : ISensor
	{
		/// <summary>
		/// True to disposed.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Listener associated.
		/// </summary>
		private IListener listener;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Sensor"/> is started.
		/// </summary>
		/// <value><c>true</c> if started; otherwise, <c>false</c>.</value>
		public bool Started
		{
			get;
			internal set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Sensor"/> class.
		/// </summary>
		/// <param name="listener">Listener.</param>
		public Sensor(IListener listener)
		{
			this.listener = listener;
		}

		/// <summary>
		/// If sensor is supported.
		/// </summary>
		/// <returns>True if sensor is supported.</returns>
		public bool Exist()
		{
			// A null listener reports the sensor as unsupported instead of throwing.
			return this.listener != null && this.listener.Exist();
		}

		/// <summary>
		/// Start this sensor.
		/// </summary>
		public void Start()
		{
			// The Started flag keeps the listener from being registered twice when Start is called
			// repeatedly.
			if (!this.Started)
			{
				this.Started = true;
				this.listener.Register();
			}
		}

		/// <summary>
		/// Stop this sensor.
		/// </summary>
		public void Stop()
		{
			// Unregisters only a sensor that was started, so calling Stop first or twice does
			// nothing.
			if (this.Started)
			{
				this.Started = false;
				this.listener.Unregister();
			}
		}

		/// <summary>
		/// Release this resources.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this.listener.Dispose();
				}
			}

			// The flag is set even when disposing is false, so a later Dispose(true) will not
			// dispose the listener.
			disposed = true;
		}
	}
}
