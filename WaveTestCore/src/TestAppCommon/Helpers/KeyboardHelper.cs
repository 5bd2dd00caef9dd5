/*
 * Wraps WaveEngine keyboard queries. The single-state checks read one snapshot. The Detected
 * variants compare the previous and current snapshots and report only the frame where a key's
 * state flips.
 */
using WaveEngine.Common.Input;

namespace TestAppCommon.Helpers
{
    public static class KeyboardHelper
    {
        public static bool KeyPressed(Keys key, KeyboardState currentKeyboardState)
        {
            return currentKeyboardState.IsKeyPressed(key);
        }

        public static bool KeyReleased(Keys key, KeyboardState currentKeyboardState)
        {
            return currentKeyboardState.IsKeyReleased(key);
        }

        /// <summary>
        /// This is an edge check: the key was released last frame and is pressed now. Holding the
        /// key across both frames returns false.
        /// </summary>
        public static bool KeyPressedDetected(Keys key, KeyboardState lastKeyboardState, KeyboardState currentKeyboardState)
        {
            return lastKeyboardState.IsKeyReleased(key) && currentKeyboardState.IsKeyPressed(key);
        }

        public static bool KeyReleasedDetected(Keys key, KeyboardState lastKeyboardState, KeyboardState currentKeyboardState)
        {
            return lastKeyboardState.IsKeyPressed(key) && currentKeyboardState.IsKeyReleased(key);
        }
    }
}
