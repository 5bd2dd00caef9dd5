/*
 * Contract for recording input and screenshots into a timeline and for replaying input. Initialize
 * comes before the other calls. The Take methods read the previous and current input snapshots of
 * one frame and return events built from them, and GetRecResultData returns everything collected
 * so far.
 */
using System;
using System.Collections.Generic;
using ScreenShot.Models;
using ScreenShot.Models.States;
using WaveEngine.Common.Input;
using WaveTestCore.Model;
using WaveTestCore.Model.Events;

namespace TestAppCommon.Services.Interfaces
{
    public interface IEventCaptureService
    {
        void Initialize(Platform platform);

        Update InitializeUpdate(long instant);

        ScreenshotState TakeVisualCapture(TimeSpan elapsedTime);

        List<KeyboardEvent> TakeKeystrokeState(KeyboardState lastKeyboardState, KeyboardState currentKeyboardState);

        RecResultData GetRecResultData();

        void InjectInput(InputState state);

        bool MousePositionChanged(MouseState lastMouseState, MouseState currentMouseState);

        MousePositionEvent TakeMousePositionState(MouseState lastMouseState, MouseState currentMouseState);

        List<MouseEvent> TakeMouseState(MouseState lastMouseState, MouseState currentMouseState);
    }
}
