/*
 * Gamepad buttons with implicit values counting up from Up = 0, so LeftThumbstickDown is 16. Each
 * thumbstick direction is its own value, and inserting a member shifts every later value.
 */
namespace WaveEngine.Common.Input
{
    public enum Buttons
    {
        Up,
        Right,
        Down,
        Left,
        A,
        B,
        X,
        Y,
        LeftStick,
        RightStick,
        LefShoulder,
        RightShoulder,
        Back,
        Start,
        LeftTrigger,
        RightTrigger,
        LeftThumbstickDown,
        LeftThumbstickLeft,
        LeftThumbstickRight,
        LeftThumbstickUp,
        RightThumbstickDown,
        RightThumbstickLeft,
        RightThumbstickRight,
        RightThumbstickUp
    }
}
