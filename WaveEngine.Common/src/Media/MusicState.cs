/*
 * Music states where Paused is zero, unlike PlayState, where Playing is zero.
 */
namespace WaveEngine.Common.Media
{
    public enum MusicState
    {
        Paused = 0,
        Playing = 1,
        Stopped = 2
    }
}
