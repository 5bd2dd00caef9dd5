using WaveEngine.Common.Input;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// The compass sensor, over the listener of the platform.
    /// </summary>
    internal class Compass : Sensor, ICompass
    {
        private CompassState state;

        private readonly ICompassListener compassListener;

        public Compass(ICompassListener compassListener) : base(compassListener)
        {
            this.compassListener = compassListener;
            state = new CompassState();
        }

        /// <summary>
        /// Reads the current state from the listener.
        /// </summary>
        /// <returns>The compass state.</returns>
        public CompassState GetState()
        {
            state = compassListener.GetState();
            return state;
        }
    }
}
