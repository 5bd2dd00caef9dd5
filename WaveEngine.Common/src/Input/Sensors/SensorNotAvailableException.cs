using System;

namespace WaveEngine.Common.Input.Sensors
{
    /// <summary>
    /// Thrown when a sensor is started on a device that does not have it.
    /// </summary>
    public class SensorNotAvailableException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SensorNotAvailableException"/> class.
        /// </summary>
        /// <param name="sensor">Name of the missing sensor.</param>
        public SensorNotAvailableException(string sensor)
            : base(string.Format("The {0} sensor is not available on this device.", sensor))
        {
        }
    }
}
