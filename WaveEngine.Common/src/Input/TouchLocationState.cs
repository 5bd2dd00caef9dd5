/*
 * Touch phases, where Invalid is zero, so an unset touch reads as invalid.
 */
namespace WaveEngine.Common.Input
{
    public enum TouchLocationState
    {
        Invalid = 0,
        Release = 1,
        Pressed = 2,
        Moved = 3
    }
}
