/*
 * Implicit values in order: Paused is 0, Playing is 1 and Stopped is 2.
 */
namespace WaveEngine.Common.Media
{
    public enum VideoState
    {
        Paused,
        Playing,
        Stopped
    }
}
