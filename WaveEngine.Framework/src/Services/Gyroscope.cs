/*
 * Adapts a gyroscope listener to the sensor interface, handing the listener to the Sensor base and
 * reading state from it on demand.
 */
using WaveEngine.Common.Input;

namespace WaveEngine.Framework.Services
{
    internal class Gyroscope : Sensor, IGyroscope
    {
        private GyroscopeState state;

        private readonly IGyroscopeListener gyroscopeListener;

        public Gyroscope(IGyroscopeListener gyroscopeListener) : base(gyroscopeListener)
        {
            this.gyroscopeListener = gyroscopeListener;
            state = new GyroscopeState();
        }

        public GyroscopeState GetState()
        {
            // Each call polls the listener again; the field only keeps the last read.
            state = gyroscopeListener.GetState();
            return state;
        }
    }      
}
