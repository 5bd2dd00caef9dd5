/*
 * Scroll directions, vertical then horizontal, where Up is zero and Right is three.
 */
namespace WaveEngine.Common.Input.Mouse
{
    public enum MouseScrollDirections
    {
        Up = 0,
        Down = 1,
        Left = 2,
        Right = 3
    }
}
