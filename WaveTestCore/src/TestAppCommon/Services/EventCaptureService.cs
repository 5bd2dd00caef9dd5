/*
 * Records a session's input and screen frames, and replays recorded input into the engine.
 * Initialize must run first: it resets the screenshot and timeline services, sets the capture
 * counter to zero and caches the key and button lists that later methods iterate. During
 * recording, a caller opens a frame with InitializeUpdate and calls the Take methods, which turn
 * pairs of last and current input snapshots into string-based events or store screenshots.
 * GetRecResultData packs the serialized timeline and the stored screenshots. InjectInput works the
 * other way, writing recorded states into the engine's input structs by reflection.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ScreenShot.Helpers;
using ScreenShot.Models;
using ScreenShot.Models.States;
using TestAppCommon.Helpers;
using TestAppCommon.Services.Interfaces;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Input;
using WaveEngine.Framework.Services;
using WaveTestCore.Model;
using WaveTestCore.Model.Events;
using Platform = WaveTestCore.Model.Platform;

namespace TestAppCommon.Services
{
    public class EventCaptureService : IEventCaptureService
    {
        readonly ITimelineService timelineService;

        readonly IScreenshotService screenshotService;

        IEnumerable<Keys> allKeys;

        IEnumerable<MouseKey> allMouseButtons;

        /// <summary>
        /// These are reflection fields that InjectInput searches by name and sets to a ButtonState
        /// value.
        /// </summary>
        IEnumerable<FieldInfo> allWaveKeys;

        IEnumerable<FieldInfo> allWaveMouseButtons;

        /// <summary>
        /// Gives each ScreenshotState an id. The first capture after Initialize gets 0 and the next
        /// gets 1, in step with the order screenshots are added to the screenshot service.
        /// </summary>
        long eventCaptureCounter;

        public EventCaptureService(ITimelineService timelineService, IScreenshotService screenshotService)
        {
            this.screenshotService = screenshotService;
            this.timelineService = timelineService;
        }

        public void Initialize(Platform platform)
        {
            this.screenshotService.Init();
            this.timelineService.Init(platform);
            this.eventCaptureCounter = 0;

            // The Take and Inject methods iterate these cached lists, so they throw if Initialize
            // has not run first.
            this.allWaveKeys = ReflectionHelper.GetAllPublicButtonStateFields(typeof(KeyboardState));
            this.allWaveMouseButtons = ReflectionHelper.GetAllPublicButtonStateFields(typeof(MouseState));
            this.allKeys = EnumUtil.GetValues<Keys>();
            this.allMouseButtons = EnumUtil.GetValues<MouseKey>();
        }

        /// <summary>
        /// Initialize a new capture - a complete Update frame
        /// </summary>
        /// <param name="instant">Gets or sets the instant</param>
        public Update InitializeUpdate(long instant)
        {
            var latestUpdate = new Update { Instant = instant };

            this.timelineService.AddUpdate(latestUpdate);

            return latestUpdate;
        }

        /// <summary>
        /// Take a visual snapshot of the screen
        /// </summary>
        /// <returns>The visual capture.</returns>
        /// <param name="elapsedTime">Elapsed time</param>
        public ScreenshotState TakeVisualCapture(TimeSpan elapsedTime)
        {
            // The viewport size is read again after the capture. It must equal the size used
            // inside GetWaveCapture for the stored bytes to decode, so the viewport must not
            // change between these calls.
            byte[] captureBytes = ScreenshotHelper.GetWaveCapture(elapsedTime);
            int captureWidth = ScreenshotHelper.GetWaveCaptureWidth();
            int captureHeight = ScreenshotHelper.GetWaveCaptureHeight();

            this.screenshotService.AddScreenshot(captureBytes, captureWidth, captureHeight);

            // Post-increment returns the counter's value from before this capture, so the first
            // call after Initialize returns id 0.
            var screenShot = new ScreenshotState() { Id = this.eventCaptureCounter++ };

            return screenShot;
        }

        /// <summary>
        /// Takes the keystroke state.
        /// </summary>
        /// <returns>The keystroke state.</returns>
        /// <param name="lastKeyboardState">The last keyboard.</param>
        /// <param name="currentKeyboardState">The actual keyboard.</param>
        public List<ScreenShot.Models.KeyboardEvent> TakeKeystrokeState(KeyboardState lastKeyboardState, KeyboardState currentKeyboardState)
        {
            // An empty list means no key is down and none was released this frame.
            var result = new List<ScreenShot.Models.KeyboardEvent>();

            foreach (var key in this.allKeys)
            {
                // Pressed is reported on every frame a key is held, but Released only on the frame
                // it goes up. For example, holding a key for three frames and then letting go
                // yields three Pressed events and then one Released.
                bool pressed = KeyboardHelper.KeyPressed(key, currentKeyboardState);
                bool released = KeyboardHelper.KeyReleasedDetected(key, lastKeyboardState, currentKeyboardState);

                // Pressed needs the key down now and Released needs it up now, so each key adds at
                // most one event per call.
                if (pressed)
                {
                    result.Add(new ScreenShot.Models.KeyboardEvent()
                    {
                        Key = key.ToString(),
                        State = ButtonState.Pressed.ToString()
                    });
                }

                if (released)
                {
                    result.Add(new ScreenShot.Models.KeyboardEvent()
                    {
                        Key = key.ToString(),
                        State = ButtonState.Released.ToString()
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the mouse state.
        /// </summary>
        /// <returns>The mouse state.</returns>
        /// <param name="lastMouseState">Last mouse state.</param>
        /// <param name="currentMouseState">Current mouse state.</param>
        public List<MouseEvent> TakeMouseState(MouseState lastMouseState, MouseState currentMouseState)
        {
            var result = new List<MouseEvent>();

            foreach (var mouseButton in this.allMouseButtons)
            {
                // Same rule as for keys: Pressed on every held frame and Released only on the
                // release frame. Type holds the MouseKey name.
                bool pressed = MouseHelper.IsMouseButtonPressed(mouseButton, currentMouseState);
                bool released = MouseHelper.MouseButtonReleasedDetected(mouseButton, lastMouseState, currentMouseState);

                if (pressed)
                {
                    result.Add(new MouseEvent()
                    {
                        Type = mouseButton.ToString(),
                        State = ButtonState.Pressed.ToString()
                    });
                }

                if (released)
                {
                    result.Add(new MouseEvent()
                    {
                        Type = mouseButton.ToString(),
                        State = ButtonState.Released.ToString()
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the mouse position state.
        /// </summary>
        /// <returns>The mouse position state.</returns>
        /// <param name="lastMouseState">Last mouse state.</param>
        /// <param name="currentMouseState">Current mouse state.</param>
        public MousePositionEvent TakeMousePositionState(MouseState lastMouseState, MouseState currentMouseState)
        {
            return new MousePositionEvent()
            {
                X = currentMouseState.X,
                Y = currentMouseState.Y,
                Wheel = currentMouseState.Wheel
            };
        }

        /// <summary>
        /// Tells whether the mouse moved or its wheel turned between the two states.
        /// </summary>
        /// <returns><c>true</c> if the position or the wheel changed; otherwise <c>false</c>.</returns>
        /// <param name="lastMouseState">Last mouse state.</param>
        /// <param name="currentMouseState">Current mouse state.</param>
        public bool MousePositionChanged(MouseState lastMouseState, MouseState currentMouseState)
        {
            return MouseHelper.MousePositionChanged(lastMouseState, currentMouseState);
        }

        public RecResultData GetRecResultData()
        {
            // The timeline is serialized at call time, so updates added later are missing from the
            // returned JSON. The screenshot list is passed on exactly as the service returns it.
            string timelineJson = this.timelineService.SerializeTimeline();
            List<WaveTestCore.Model.ScreenShot> screenshots = this.screenshotService.GetScreenshots();

            return new RecResultData()
            {
                Timeline = timelineJson,
                ScreenShots = screenshots
            };
        }

        public void InjectInput(InputState state)
        {
            // Held as object so that, if the state is a value type, SetValue changes this single
            // boxed instance. Every keyboard event accumulates in it before it is cast back and
            // written to the engine.
            object keyboardState = WaveServices.Input.KeyboardState;

            foreach (var keyEvent in state.KeyboardEvents)
            {
                // First throws InvalidOperationException when no field matches the recorded key
                // name. Injection then stops with earlier events already applied.
                var waveKey = this.allWaveKeys.First(k => k.Name == keyEvent.Key);

                var waveState = this.GetKeyState(keyEvent.State);

                waveKey.SetValue(keyboardState, waveState);

                // The engine's keyboard state is reassigned after each event, so at that point it
                // holds every earlier event in the list.
                WaveServices.Input.KeyboardState = (KeyboardState)keyboardState;
            }

            object mouseState = WaveServices.Input.MouseState;

            foreach (var mouseEvent in state.MouseEvents)
            {
                // Mouse events are matched by MouseState field name, so a recorded Type such as
                // LeftButton must equal a field name exactly.
                var waveKey = this.allWaveMouseButtons.First(k => k.Name == mouseEvent.Type);

                var waveState = this.GetKeyState(mouseEvent.State);

                waveKey.SetValue(mouseState, waveState);

                WaveServices.Input.KeyboardState = (KeyboardState)keyboardState;
            }

            // The mouse state is written back once, after all mouse events have been applied to
            // the boxed instance.
            WaveServices.Input.MouseState = (MouseState)mouseState;
        }

        private ButtonState GetKeyState(string state)
        {
            // Any value other than the exact string Pressed, including null or a different letter
            // case, maps to Released.
            ButtonState result = ButtonState.Released;

            if (state == "Pressed")
            {
                result = ButtonState.Pressed;
            }

            return result;
        }
    }
}
