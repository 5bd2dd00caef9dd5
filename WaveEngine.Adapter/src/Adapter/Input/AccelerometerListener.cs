/*
 * Stands in for an accelerometer where none is available: the state it returns is never updated,
 * and Register and Unregister do nothing.
 */
using WaveEngine.Common.Input;

namespace WaveEngine.Adapter.Input
{
    class AccelerometerListener : IAccelerometerListener
    {
        private AccelerometerState state;

        public AccelerometerListener()
        {
            this.state = new AccelerometerState();
            // Exist always returns false, so callers see a disconnected sensor.
            this.state.IsConnected = this.Exist();
        }

        public AccelerometerState GetState()
        {
            return this.state;
        }

        public bool Exist()
        {
            return false;
        }

        public void Register()
        {
        }

        public void Unregister()
        {
        }

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion
    }
}
