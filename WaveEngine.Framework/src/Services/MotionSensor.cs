/*
 * Adapts a motion listener to the sensor interface, handing it to the Sensor base and reading
 * state from it on demand.
 */
using WaveEngine.Common.Input;

namespace WaveEngine.Framework.Services
{
    internal class MotionSensor : Sensor, IMotionSensor
    {
        private MotionState state;

        private readonly IMotionSensorListener motionListener;

        public MotionSensor(IMotionSensorListener motionListener) : base(motionListener)
        {
            this.motionListener = motionListener;
            state = new MotionState();
        }

        public MotionState GetState()
        {
            // Each call polls the listener again; the field only keeps the last read.
            state = motionListener.GetState();
            return state;
        }
    }
}
