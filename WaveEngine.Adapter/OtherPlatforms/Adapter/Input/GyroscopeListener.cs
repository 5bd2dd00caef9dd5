/*
 * Gyroscope listener that reports no sensor. Exist returns false, Register, Unregister and Dispose
 * do nothing, and GetState returns the one state created in the constructor.
 */
using WaveEngine.Common.Input;
namespace WaveEngine.Adapter.Input
{
	public class GyroscopeListener : IGyroscopeListener
	{
		private GyroscopeState state;
		public GyroscopeListener()
		{
			state = new GyroscopeState();
		}
		public GyroscopeState GetState()
		{
			return state;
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
