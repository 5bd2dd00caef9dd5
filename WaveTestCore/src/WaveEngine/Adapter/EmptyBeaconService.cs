/*
 * Beacon that discards countdown and percentage reports, which makes progress reporting a no-op.
 */
using WaveTestCore.Services;

namespace WaveEngine.Adapter
{
    public class EmptyBeaconService : IBeaconService
    {
        public void WriteCountdown(int value)
        {
           //no need   
        }

        public void WritePercentage(float percentage)
        {
            //no need 
        }
    }
}
