/*
 * Reports progress both as a percentage and as a countdown value.
 */
namespace WaveTestCore.Services
{
    public interface IBeaconService
    {
        void WritePercentage(float percentage);

        void WriteCountdown(int value);
    }
}
