/*
 * Stands in for a compass where none is available: Exist always returns false, Register and
 * Unregister do nothing, and GetState returns the same unchanged state object every time.
 */
using WaveEngine.Common.Input;

namespace WaveEngine.Adapter.Input
{
    public class CompassListener : ICompassListener
    {
        private CompassState state;

        public CompassListener()
        {
            this.state = new CompassState();
        }

        public CompassState GetState()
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
