/*
 * Compass listener that reports no sensor. Exist returns false, Register, Unregister and Dispose
 * do nothing, and GetState returns the single state made in the constructor.
 */
using WaveEngine.Common.Input;
namespace WaveEngine.Adapter.Input
{
	public class CompassListener : ICompassListener
	{
		private CompassState state;
		public CompassListener()
		{
			state = new CompassState();
		}
		public CompassState GetState()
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
