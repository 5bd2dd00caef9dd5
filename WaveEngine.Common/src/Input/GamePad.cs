/*
 * Value types that group a gamepad reading. Button and D-pad fields hold ButtonState, whose zero
 * is Release, so a zeroed struct reads as all released.
 */
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Input
{
    public struct GamePadButtons
    {
        public ButtonState A;
        public ButtonState B;
        public ButtonState X;
        public ButtonState Y;
        public ButtonState LeftStick;
        public ButtonState RightStick;
        public ButtonState LeftShoulder;
        public ButtonState RightShoulder;
        public ButtonState Back;
        public ButtonState Start;
    }

    public struct GamePadDPad
    {
        public ButtonState Up;
        public ButtonState Right;
        public ButtonState Down;
        public ButtonState Left;
    }

    /// <summary>
    /// One Vector2 for each stick.
    /// </summary>
    public struct GamePadThumbSticks
    {
        public Vector2 Left;
        public Vector2 Right;
    }

    /// <summary>
    /// Plain floats for each trigger; no range is enforced here.
    /// </summary>
    public struct GamePadTriggers
    {
        public float Left;
        public float Right;
    }
}
