/*
 * Reports an accelerometer that is never present: Exist always returns false, so the state stays
 * disconnected, and registering or unregistering does nothing.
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
            // IsConnected is set once here, and GetState returns this same instance on every call.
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

        public void Dispose()
        {
        }
    }
}
