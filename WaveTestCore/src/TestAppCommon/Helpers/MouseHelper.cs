/*
 * Maps a small button enum onto the matching ButtonState field of a WaveEngine MouseState and
 * builds press and release checks on top of that mapping. The single-state checks read one
 * snapshot. The Detected methods compare the previous and current snapshots to find the frame
 * where a button changes. MousePositionChanged compares the coordinates and the wheel.
 */
#pragma warning disable 1591

using WaveEngine.Common.Input;

namespace TestAppCommon.Helpers
{
    /// <summary>
    /// EventCaptureService writes these names into recorded mouse events through ToString.
    /// InjectInput then looks them up among the MouseState field names, so renaming a member
    /// changes both recording and replay.
    /// </summary>
    public enum MouseKey
    {
        MiddleButton,
        LeftButton,
        RightButton        
    }

    public static class MouseHelper
    {
        /// <summary>
        /// A wheel change alone counts as a change, so scrolling without moving the pointer still
        /// returns true.
        /// </summary>
        public static bool MousePositionChanged(MouseState lastMouseState, MouseState currentMouseState)
        {
            return lastMouseState.X != currentMouseState.X || lastMouseState.Y != currentMouseState.Y || lastMouseState.Wheel != currentMouseState.Wheel;
        }

        public static bool IsMouseButtonPressed(MouseKey key, MouseState currentMouseState)
        {
            return GetButtonState(key, currentMouseState) == ButtonState.Pressed;
        }
        
        public static bool IsMouseButtonReleased(MouseKey key, MouseState currentMouseState)
        {
            return GetButtonState(key, currentMouseState) == ButtonState.Released;
        }      

        public static bool MouseButtonPressedDetected(MouseKey key, MouseState lastMouseState, MouseState currentMouseState)
        {
            return IsMouseButtonReleased(key, lastMouseState) && IsMouseButtonPressed(key, currentMouseState);
        }
        
        public static bool MouseButtonReleasedDetected(MouseKey key, MouseState lastMouseState, MouseState currentMouseState)
        {
            return IsMouseButtonPressed(key, lastMouseState) && IsMouseButtonReleased(key, currentMouseState);
        }

        /// <summary>
        /// Any value other than LeftButton or RightButton, including MiddleButton, falls through to
        /// the middle button's state.
        /// </summary>
        private static ButtonState GetButtonState(MouseKey key, MouseState currentMouseState)
        {
            ButtonState result;

            if (key == MouseKey.LeftButton)
            {
                result = currentMouseState.LeftButton;
            }
            else if (key == MouseKey.RightButton)
            {
                result = currentMouseState.RightButton;
            }
            else
            {
                result = currentMouseState.MiddleButton;
            }

            return result;
        }
    }
}
