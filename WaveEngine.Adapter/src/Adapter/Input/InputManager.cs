/*
 * Keeps the keyboard, mouse and touch state that the engine polls each frame, fed from two
 * sources. Key presses and the wheel arrive as events from the adapter's window and are translated
 * into CurrentKeyboardState and mouseState. The mouse position and buttons are instead pushed by
 * the application through UpdateMousePosition and UpdateMouseButtonState, flipping the vertical
 * axis against the adapter's height. TouchPanelGetState then derives touch 0 from the left button
 * and the stored position, so it reflects whatever the application last reported. Dispose detaches
 * the window handlers attached in the constructor.
 */
using System;
using OpenTK;
using OpenTK.Input;
using WaveEngine.Common.Input;
using ButtonState = WaveEngine.Common.Input.ButtonState;
using GamePadState = WaveEngine.Common.Input.GamePadState;
using KeyboardState = WaveEngine.Common.Input.KeyboardState;
using MouseState = WaveEngine.Common.Input.MouseState;

namespace WaveEngine.Adapter.Input
{
    /// <summary>
    /// Mouse buttons as the application reports them to <see cref="InputManager"/>.
    /// </summary>
    public enum MouseButtons
    {
        /// <summary>
        /// UpdateMouseButtonState handles only these three values; any other value cast to this
        /// enum leaves the mouse state unchanged.
        /// </summary>
        Left = 0,
        Right = 1,
        Center = 2,
    }

    /// <summary>
    /// Input of the OpenTK window: keys arrive from the window's key events into
    /// <see cref="CurrentKeyboardState"/>; the mouse position and buttons are reported by the
    /// application each frame; the left button also stands for touch 0. No game pad.
    /// </summary>
    public class InputManager : IInput
    {
        /// <summary>
        /// The keyboard as the key events left it; also written directly by hosts.
        /// </summary>
        public KeyboardState CurrentKeyboardState;

        /// <summary>
        /// Kept for its Height, which UpdateMousePosition reads on every call to flip the vertical
        /// coordinate.
        /// </summary>
        private Adapter adapter;

        /// <summary>
        /// Held so Dispose can detach the same three handlers from the same window; null when the
        /// adapter had no GameView, in which case no key or wheel event ever reaches this class.
        /// </summary>
        private GameWindow window;

        /// <summary>
        /// Position and buttons are written only by the application's calls, Wheel only by the
        /// window's wheel event, and IsConnected once by the constructor.
        /// </summary>
        private MouseState mouseState;

        /// <summary>
        /// Never written after construction, so every player index gets the same default state.
        /// </summary>
        private GamePadState gamePadState;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputManager"/> class.
        /// </summary>
        /// <param name="adapter">The adapter, whose window delivers the keys.</param>
        public InputManager(Adapter adapter)
        {
            this.adapter = adapter;
            // Marked connected up front so callers see the keyboard and mouse as present before
            // the first event or report arrives.
            this.CurrentKeyboardState.IsConnected = true;
            this.mouseState.IsConnected = true;

            // When GameView is null no handlers are attached, and the keyboard changes only when a
            // host writes CurrentKeyboardState directly.
            this.window = adapter.GameView;
            if (this.window != null)
            {
                this.window.KeyDown += this.OnKeyDown;
                this.window.KeyUp += this.OnKeyUp;
                this.window.MouseWheel += this.OnMouseWheel;
            }
        }

        /// <inheritdoc/>
        public event Action OnInputChanged;

        /// <inheritdoc/>
        public KeyboardState KeyboardGetState()
        {
            // Returns the field as it stands, whether the last change came from a key event or
            // from a host writing the field.
            return this.CurrentKeyboardState;
        }

        /// <inheritdoc/>
        public MouseState MouseGetState()
        {
            return this.mouseState;
        }

        /// <inheritdoc/>
        public GamePadState GamePadGetState(PlayerIndex playerIndex)
        {
            // The player index is ignored; the result is the unwritten default state.
            return this.gamePadState;
        }

        /// <summary>
        /// There is no game pad to vibrate.
        /// </summary>
        public bool SetGamePadGetVibration(PlayerIndex playerIndex, float leftMotor, float leftTrigger, float rightMotor, float rightTrigger)
        {
            // Reports false on every call, whatever the motor and trigger values.
            return false;
        }

        /// <summary>
        /// The left button stands for touch 0 at the mouse position.
        /// </summary>
        public void TouchPanelGetState(ref TouchPanelState state)
        {
            // The touch panel is reported connected on every call, even when the mouse has never
            // been reported.
            state.IsConnected = true;
            if (this.mouseState.LeftButton == ButtonState.Pressed)
            {
                // Uses the already flipped coordinates, so with the left button pressed at stored
                // position (100, 50) touch 0 lands at (100, 50), top-left origin.
                state.AddTouchLocation(0, this.mouseState.X, this.mouseState.Y);
            }
            else if (state.Count > 0)
            {
                // Once the left button is no longer pressed, touch 0 is removed from a state that
                // still holds touches, ending the press on the next poll after release.
                state.RemoveTouchLocation(0);
            }
        }

        /// <summary>
        /// Sets the mouse position. The application gives it with the origin at the bottom left
        /// of the view; the state keeps it from the top left. The id is -1 for a plain move, or
        /// the button held while dragging.
        /// </summary>
        public void UpdateMousePosition(int id, int x, int y)
        {
            // The id is not used; only the coordinates are stored, so moves and drags update the
            // position the same way.
            this.mouseState.X = x;
            // Flips from bottom-left to top-left origin: with an adapter height of 600, y = 0
            // becomes 600 and y = 600 becomes 0. The adapter's height must already match the view,
            // so after a resize the adapter has to be told before positions are reported.
            this.mouseState.Y = this.adapter.Height - y;
        }

        /// <summary>
        /// Sets the state of one mouse button.
        /// </summary>
        public void UpdateMouseButtonState(MouseButtons button, ButtonState state)
        {
            // Buttons are set independently, so the application must report each press and each
            // release; a missed release leaves the button held and touch 0 active.
            switch (button)
            {
                case MouseButtons.Left:
                    this.mouseState.LeftButton = state;
                    break;
                case MouseButtons.Right:
                    this.mouseState.RightButton = state;
                    break;
                case MouseButtons.Center:
                    this.mouseState.MiddleButton = state;
                    break;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Clearing the window afterwards makes a second call do nothing.
            if (this.window != null)
            {
                this.window.KeyDown -= this.OnKeyDown;
                this.window.KeyUp -= this.OnKeyUp;
                this.window.MouseWheel -= this.OnMouseWheel;
                this.window = null;
            }
        }

        private void OnKeyDown(object sender, KeyboardKeyEventArgs e)
        {
            // Every KeyDown sets the key to Pressed, so a repeated KeyDown for a held key leaves
            // the state as it was.
            this.SetKey(e.Key, ButtonState.Pressed);
        }

        private void OnKeyUp(object sender, KeyboardKeyEventArgs e)
        {
            // The release writes ButtonState.Release into the same field the press set, so the
            // pair toggles one field per key.
            this.SetKey(e.Key, ButtonState.Release);
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The delta is added, never replaced and never reset here, so two events of Delta 1
            // leave Wheel at 2 and callers must compare against the previous value to get the
            // movement.
            this.mouseState.Wheel += e.Delta;
        }

        /// <summary>
        /// Keys without a field in the keyboard state are dropped.
        /// </summary>
        private void SetKey(Key key, ButtonState state)
        {
            // Each case writes one field of the keyboard state; several keys land in fields with
            // different names, so code reading the state must use the field names below, not the
            // window's key names.
            switch (key)
            {
                case Key.Escape: this.CurrentKeyboardState.Escape = state; break;
                case Key.Number0: this.CurrentKeyboardState.Number0 = state; break;
                case Key.Number1: this.CurrentKeyboardState.Number1 = state; break;
                case Key.Number2: this.CurrentKeyboardState.Number2 = state; break;
                case Key.Number3: this.CurrentKeyboardState.Number3 = state; break;
                case Key.Number4: this.CurrentKeyboardState.Number4 = state; break;
                case Key.Number5: this.CurrentKeyboardState.Number5 = state; break;
                case Key.Number6: this.CurrentKeyboardState.Number6 = state; break;
                case Key.Number7: this.CurrentKeyboardState.Number7 = state; break;
                case Key.Number8: this.CurrentKeyboardState.Number8 = state; break;
                case Key.Number9: this.CurrentKeyboardState.Number9 = state; break;
                // The window's BackSpace key is stored in the Back field.
                case Key.BackSpace: this.CurrentKeyboardState.Back = state; break;
                case Key.Tab: this.CurrentKeyboardState.Tab = state; break;
                case Key.A: this.CurrentKeyboardState.A = state; break;
                case Key.B: this.CurrentKeyboardState.B = state; break;
                case Key.C: this.CurrentKeyboardState.C = state; break;
                case Key.D: this.CurrentKeyboardState.D = state; break;
                case Key.E: this.CurrentKeyboardState.E = state; break;
                case Key.F: this.CurrentKeyboardState.F = state; break;
                case Key.G: this.CurrentKeyboardState.G = state; break;
                case Key.H: this.CurrentKeyboardState.H = state; break;
                case Key.I: this.CurrentKeyboardState.I = state; break;
                case Key.J: this.CurrentKeyboardState.J = state; break;
                case Key.K: this.CurrentKeyboardState.K = state; break;
                case Key.L: this.CurrentKeyboardState.L = state; break;
                case Key.M: this.CurrentKeyboardState.M = state; break;
                case Key.N: this.CurrentKeyboardState.N = state; break;
                case Key.O: this.CurrentKeyboardState.O = state; break;
                case Key.P: this.CurrentKeyboardState.P = state; break;
                case Key.Q: this.CurrentKeyboardState.Q = state; break;
                case Key.R: this.CurrentKeyboardState.R = state; break;
                case Key.S: this.CurrentKeyboardState.S = state; break;
                case Key.T: this.CurrentKeyboardState.T = state; break;
                case Key.U: this.CurrentKeyboardState.U = state; break;
                case Key.V: this.CurrentKeyboardState.V = state; break;
                case Key.W: this.CurrentKeyboardState.W = state; break;
                case Key.X: this.CurrentKeyboardState.X = state; break;
                case Key.Y: this.CurrentKeyboardState.Y = state; break;
                case Key.Z: this.CurrentKeyboardState.Z = state; break;
                case Key.Enter: this.CurrentKeyboardState.Enter = state; break;
                // Left and right modifiers have separate fields; no combined Control, Shift or Alt
                // value is set, so a check for either side must read both.
                case Key.ControlLeft: this.CurrentKeyboardState.LeftControl = state; break;
                case Key.ControlRight: this.CurrentKeyboardState.RightControl = state; break;
                case Key.ShiftLeft: this.CurrentKeyboardState.LeftShift = state; break;
                case Key.ShiftRight: this.CurrentKeyboardState.RightShift = state; break;
                case Key.AltLeft: this.CurrentKeyboardState.LeftAlt = state; break;
                case Key.AltRight: this.CurrentKeyboardState.RightAlt = state; break;
                case Key.WinLeft: this.CurrentKeyboardState.LeftWindows = state; break;
                case Key.WinRight: this.CurrentKeyboardState.RightWindows = state; break;
                // The window's Menu key is stored in the Application field.
                case Key.Menu: this.CurrentKeyboardState.Application = state; break;
                case Key.Semicolon: this.CurrentKeyboardState.Semicolon = state; break;
                // Quote is stored in the Apostrophe field.
                case Key.Quote: this.CurrentKeyboardState.Apostrophe = state; break;
                case Key.Grave: this.CurrentKeyboardState.Grave = state; break;
                case Key.BackSlash: this.CurrentKeyboardState.BackSlash = state; break;
                case Key.Comma: this.CurrentKeyboardState.Comma = state; break;
                case Key.Period: this.CurrentKeyboardState.Period = state; break;
                case Key.Slash: this.CurrentKeyboardState.Slash = state; break;
                case Key.Space: this.CurrentKeyboardState.Space = state; break;
                // The lock keys are recorded only as pressed or released while held; no lock
                // toggle state is kept here.
                case Key.CapsLock: this.CurrentKeyboardState.CapitalLock = state; break;
                case Key.NumLock: this.CurrentKeyboardState.NumberKeyLock = state; break;
                case Key.ScrollLock: this.CurrentKeyboardState.Scroll = state; break;
                // Keypad digits go to the NumberPad fields, separate from the Number fields of the
                // main row, so pressing keypad 5 does not set Number5.
                case Key.Keypad0: this.CurrentKeyboardState.NumberPad0 = state; break;
                case Key.Keypad1: this.CurrentKeyboardState.NumberPad1 = state; break;
                case Key.Keypad2: this.CurrentKeyboardState.NumberPad2 = state; break;
                case Key.Keypad3: this.CurrentKeyboardState.NumberPad3 = state; break;
                case Key.Keypad4: this.CurrentKeyboardState.NumberPad4 = state; break;
                case Key.Keypad5: this.CurrentKeyboardState.NumberPad5 = state; break;
                case Key.Keypad6: this.CurrentKeyboardState.NumberPad6 = state; break;
                case Key.Keypad7: this.CurrentKeyboardState.NumberPad7 = state; break;
                case Key.Keypad8: this.CurrentKeyboardState.NumberPad8 = state; break;
                case Key.Keypad9: this.CurrentKeyboardState.NumberPad9 = state; break;
                case Key.KeypadMultiply: this.CurrentKeyboardState.Multiply = state; break;
                case Key.KeypadDivide: this.CurrentKeyboardState.Divide = state; break;
                case Key.KeypadSubtract: this.CurrentKeyboardState.Subtract = state; break;
                case Key.KeypadAdd: this.CurrentKeyboardState.Add = state; break;
                case Key.KeypadDecimal: this.CurrentKeyboardState.Decimal = state; break;
                // The keypad Enter key goes to the Execute field, not to Enter, so a check of
                // Enter alone misses it.
                case Key.KeypadEnter: this.CurrentKeyboardState.Execute = state; break;
                case Key.F1: this.CurrentKeyboardState.F1 = state; break;
                case Key.F2: this.CurrentKeyboardState.F2 = state; break;
                case Key.F3: this.CurrentKeyboardState.F3 = state; break;
                case Key.F4: this.CurrentKeyboardState.F4 = state; break;
                case Key.F5: this.CurrentKeyboardState.F5 = state; break;
                case Key.F6: this.CurrentKeyboardState.F6 = state; break;
                case Key.F7: this.CurrentKeyboardState.F7 = state; break;
                case Key.F8: this.CurrentKeyboardState.F8 = state; break;
                case Key.F9: this.CurrentKeyboardState.F9 = state; break;
                case Key.F10: this.CurrentKeyboardState.F10 = state; break;
                case Key.F11: this.CurrentKeyboardState.F11 = state; break;
                case Key.F12: this.CurrentKeyboardState.F12 = state; break;
                case Key.F13: this.CurrentKeyboardState.F13 = state; break;
                case Key.F14: this.CurrentKeyboardState.F14 = state; break;
                case Key.F15: this.CurrentKeyboardState.F15 = state; break;
                // PrintScreen is stored in the Print field.
                case Key.PrintScreen: this.CurrentKeyboardState.Print = state; break;
                case Key.Pause: this.CurrentKeyboardState.Pause = state; break;
                case Key.Sleep: this.CurrentKeyboardState.Sleep = state; break;
                case Key.Home: this.CurrentKeyboardState.Home = state; break;
                case Key.End: this.CurrentKeyboardState.End = state; break;
                case Key.PageUp: this.CurrentKeyboardState.PageUp = state; break;
                case Key.PageDown: this.CurrentKeyboardState.PageDown = state; break;
                case Key.Insert: this.CurrentKeyboardState.Insert = state; break;
                case Key.Delete: this.CurrentKeyboardState.Delete = state; break;
                case Key.Up: this.CurrentKeyboardState.Up = state; break;
                case Key.Down: this.CurrentKeyboardState.Down = state; break;
                case Key.Left: this.CurrentKeyboardState.Left = state; break;
                case Key.Right: this.CurrentKeyboardState.Right = state; break;
            }
        }
    }
}
