/*
 * Stands in for a gyroscope where none is available: Exist returns false, GetState hands back one
 * state object created once and never changed, and registering does nothing.
 */
using WaveEngine.Common.Input;

namespace WaveEngine.Adapter.Input
{
    public class GyroscopeListener : IGyroscopeListener
    {
        private GyroscopeState state;

        public GyroscopeListener()
        {
            this.state = new GyroscopeState();
        }

        public GyroscopeState GetState()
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
