/*
 * Playback states where Playing is zero, so a default value reads as playing.
 */
namespace WaveEngine.Common.Media
{
    public enum PlayState
    {
        Playing = 0,
        Paused = 1,
        Stopped = 2
    }
}
