/*
 * Platform hook that decides, from two keyboard snapshots, whether to exit or take a screenshot.
 */
using WaveEngine.Common.Input;

namespace TestAppCommon
{
    public interface IPlatformConceptService
    {
        bool ManageGameExit(KeyboardState lastKeyboardState, KeyboardState currentKeyboardState);

        bool GetScreenShot(KeyboardState lastKeyboardState, KeyboardState currentKeyboardState);
    }
}
