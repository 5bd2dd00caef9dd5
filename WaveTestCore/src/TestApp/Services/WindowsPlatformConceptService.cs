/*
 * Maps reserved keys to test actions by comparing the previous and current keyboard states. A
 * release of Escape that KeyboardHelper detects signals an exit, and a release of B signals a
 * screenshot. Both checks depend only on the two states passed in, so the caller decides which
 * frames are compared.
 */
using TestAppCommon;
using TestAppCommon.Helpers;
using WaveEngine.Common.Input;

namespace TestApp.Services
{
    public class WindowsPlatformConceptService : IPlatformConceptService
    {
        private const Keys SnapshootReservedKey = Keys.B;
        private const Keys EscapeReservedKey = Keys.Escape;

        public bool ManageGameExit(KeyboardState lastKeyboardState, KeyboardState currentKeyboardState)
        {
            return KeyboardHelper.KeyReleasedDetected(EscapeReservedKey, lastKeyboardState, currentKeyboardState);
        }

        public bool GetScreenShot(KeyboardState lastKeyboardState, KeyboardState currentKeyboardState)
        {
            return KeyboardHelper.KeyReleasedDetected(SnapshootReservedKey, lastKeyboardState, currentKeyboardState);
        }
    }
}
