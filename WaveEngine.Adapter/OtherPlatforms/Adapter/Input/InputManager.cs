/*
 * Provides the engine's input interface on desktop by combining three sources: DirectInput for
 * keyboard keys and mouse buttons, Windows Forms events for cursor position and wheel, and XInput
 * for four gamepad slots. Each Get*State call polls its source and builds an engine state.
 * ReadKeyboard and ReadMouse refresh the shared DirectInput snapshots and try to reacquire a
 * device that was lost or never acquired. TouchPanelGetState does not poll; it reuses the last
 * mouse snapshot, so it sees the buttons from the most recent MouseGetState call. Activate and
 * Deactivate gate all keyboard and mouse polling, while compass and gyroscope report no device.
 */
using System;
using System.Text;
using SharpDX.DirectInput;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Input;
using Keyboard = SharpDX.DirectInput.Keyboard;
using Mouse = SharpDX.DirectInput.Mouse;
using Key = SharpDX.DirectInput.Key;
using KeyboardState = WaveEngine.Common.Input.KeyboardState;
using MouseState = WaveEngine.Common.Input.MouseState;
namespace WaveEngine.Adapter.Input
{
	public partial class InputManager : IInput
	{
		/// <summary>
		/// Root object from which the constructor creates the keyboard and mouse devices.
		/// </summary>
		private SharpDX.DirectInput.DirectInput directInput;
		private Mouse mouse;
		private Keyboard keyboard;
		private bool disposed;
		/// <summary>
		/// Cursor position written only by Form_MouseMove, in window coordinates or scaled to the
		/// adapter resolution; it stays 0 when there is no form.
		/// </summary>
		private int mouseX;
		private int mouseY;
		/// <summary>
		/// Latest wheel delta from Form_MouseWheel. Each event overwrites the value rather than
		/// adding to it, and MouseGetState resets it to 0 after reporting it.
		/// </summary>
		private int mouseWheel;
		/// <summary>
		/// Replaced on every ReadKeyboard call and read by GetKeyState, so key values are only
		/// meaningful right after ReadKeyboard returns true.
		/// </summary>
		private SharpDX.DirectInput.KeyboardState keyboardState;
		/// <summary>
		/// Replaced on every ReadMouse call; its Buttons entries 0, 1 and 2 give left, right and
		/// middle. It is null until the first ReadMouse, and TouchPanelGetState reads it without
		/// polling.
		/// </summary>
		private SharpDX.DirectInput.MouseState mouseState;
		/// <summary>
		/// One XInput controller per player slot; GamePadGetState and SetGamePadGetVibration index
		/// it by casting PlayerIndex to int.
		/// </summary>
		private SharpDX.XInput.Controller[] controllers =
			{
				new SharpDX.XInput.Controller(SharpDX.XInput.UserIndex.One),
				new SharpDX.XInput.Controller(SharpDX.XInput.UserIndex.Two),
				new SharpDX.XInput.Controller(SharpDX.XInput.UserIndex.Three),
				new SharpDX.XInput.Controller(SharpDX.XInput.UserIndex.Four),
			};
		GyroscopeState gyroscopeState;
		/// <summary>
		/// Divisor that maps raw signed 16-bit stick values to roughly -1..1, e.g. 16384 / 32767 ≈
		/// 0.5.
		/// </summary>
		const short ThumbMaxValue = 32767;
		/// <summary>
		/// Cached result per slot, reused across calls. A pad that disconnects gets IsConnected
		/// cleared but keeps the button and stick values from its last connected read.
		/// </summary>
		GamePadState[] gamePadState = new GamePadState[4];
		private Adapter adapter;
		/// <summary>
		/// Gates ReadKeyboard and ReadMouse; true from construction and toggled by Activate and
		/// Deactivate.
		/// </summary>
		private bool isActive;
		public event EventHandler<CompassChangedArgs> OnCompassChanged;
		/// <summary>
		/// Keyboard or mouse creation failures leave the field null; both are null-checked
		/// afterwards.
		/// </summary>
		public InputManager(Adapter parent)
		{
			directInput = new SharpDX.DirectInput.DirectInput();
			isActive = true;
			try
			{
				keyboard = new Keyboard(directInput);
			}
			catch (Exception)
			{
				keyboard = null;
			}
			try
			{
				mouse = new Mouse(directInput);
			}
			catch (Exception)
			{
				mouse = null;
			}
			adapter = parent;
			// if it's desktop, let´s add the window handlers
			var form = parent.GraphicsDevice.Form;
			if (form != null)
			{
				if (keyboard != null)
				{
					// Foreground cooperative level lets DirectInput hold the device only while the
					// window has focus; nonexclusive leaves it available to other applications.
					keyboard.SetCooperativeLevel(parent.GraphicsDevice.Form.Handle, CooperativeLevel.NonExclusive | CooperativeLevel.Foreground);
				}
				// These events are the only source of cursor position and wheel, so without a form
				// both stay at 0.
				adapter.GraphicsDevice.Form.MouseMove += new System.Windows.Forms.MouseEventHandler(Form_MouseMove);
				adapter.GraphicsDevice.Form.MouseWheel += new System.Windows.Forms.MouseEventHandler(Form_MouseWheel);
				if (mouse != null)
				{
					mouse.SetCooperativeLevel(parent.GraphicsDevice.Form.Handle, CooperativeLevel.NonExclusive | CooperativeLevel.Foreground);
				}
			}
			// Acquire the state
			if (keyboard != null)
			{
				// Acquire failures are swallowed here; ReadKeyboard and ReadMouse call Acquire
				// again when polling reports the device lost or not acquired.
				try
				{
					keyboard.Acquire();
				}
				catch (SharpDX.SharpDXException)
				{
				}
			}
			if (mouse != null)
			{
				try
				{
					mouse.Acquire();
				}
				catch (SharpDX.SharpDXException)
				{
				}
			}
		}
		public event Action OnInputChanged;
		/// <summary>
		/// Builds a fresh engine state on each call. If ReadKeyboard fails (no device, inactive, or
		/// a device error), every key keeps its default value, yet IsConnected is still true.
		/// </summary>
		public KeyboardState KeyboardGetState()
		{
			var state = new KeyboardState();
			state.IsConnected = true;
			if (ReadKeyboard())
			{
				state.Escape = GetKeyState(Key.Escape);
				state.Number1 = GetKeyState(Key.D1);
				state.Number2 = GetKeyState(Key.D2);
				state.Number4 = GetKeyState(Key.D4);
				state.Number3 = GetKeyState(Key.D3);
				state.Number5 = GetKeyState(Key.D5);
				state.Number6 = GetKeyState(Key.D6);
				state.Number7 = GetKeyState(Key.D7);
				state.Number8 = GetKeyState(Key.D8);
				state.Number9 = GetKeyState(Key.D9);
				state.Number0 = GetKeyState(Key.D0);
				state.Back = GetKeyState(Key.Back);
				state.Tab = GetKeyState(Key.Tab);
				state.Q = GetKeyState(Key.Q);
				state.W = GetKeyState(Key.W);
				state.E = GetKeyState(Key.E);
				state.R = GetKeyState(Key.R);
				state.T = GetKeyState(Key.T);
				state.Y = GetKeyState(Key.Y);
				state.U = GetKeyState(Key.U);
				state.I = GetKeyState(Key.I);
				state.O = GetKeyState(Key.O);
				state.P = GetKeyState(Key.P);
				state.Enter = GetKeyState(Key.Return);
				state.LeftControl = GetKeyState(Key.LeftControl);
				state.A = GetKeyState(Key.A);
				state.S = GetKeyState(Key.S);
				state.D = GetKeyState(Key.D);
				state.F = GetKeyState(Key.F);
				state.G = GetKeyState(Key.G);
				state.H = GetKeyState(Key.H);
				state.J = GetKeyState(Key.J);
				state.K = GetKeyState(Key.K);
				state.L = GetKeyState(Key.L);
				state.Semicolon = GetKeyState(Key.Semicolon);
				state.Apostrophe = GetKeyState(Key.Apostrophe);
				state.Grave = GetKeyState(Key.Grave);
				state.LeftShift = GetKeyState(Key.LeftShift);
				state.BackSlash = GetKeyState(Key.Backslash);
				state.Z = GetKeyState(Key.Z);
				state.X = GetKeyState(Key.X);
				state.C = GetKeyState(Key.C);
				state.V = GetKeyState(Key.V);
				state.B = GetKeyState(Key.B);
				state.N = GetKeyState(Key.N);
				state.M = GetKeyState(Key.M);
				state.Comma = GetKeyState(Key.Comma);
				state.Period = GetKeyState(Key.Period);
				state.Slash = GetKeyState(Key.Slash);
				state.RightShift = GetKeyState(Key.RightShift);
				state.Multiply = GetKeyState(Key.Multiply);
				state.LeftAlt = GetKeyState(Key.LeftAlt);
				state.Space = GetKeyState(Key.Space);
				state.CapitalLock = GetKeyState(Key.Capital);
				state.F1 = GetKeyState(Key.F1);
				state.F2 = GetKeyState(Key.F2);
				state.F3 = GetKeyState(Key.F3);
				state.F4 = GetKeyState(Key.F4);
				state.F5 = GetKeyState(Key.F5);
				state.F6 = GetKeyState(Key.F6);
				state.F7 = GetKeyState(Key.F7);
				state.F8 = GetKeyState(Key.F8);
				state.F9 = GetKeyState(Key.F9);
				state.F10 = GetKeyState(Key.F10);
				state.NumberKeyLock = GetKeyState(Key.NumberLock);
				state.Scroll = GetKeyState(Key.ScrollLock);
				state.NumberPad7 = GetKeyState(Key.NumberPad7);
				state.NumberPad8 = GetKeyState(Key.NumberPad8);
				state.NumberPad9 = GetKeyState(Key.NumberPad9);
				state.Subtract = GetKeyState(Key.Subtract);
				state.NumberPad4 = GetKeyState(Key.NumberPad4);
				state.NumberPad5 = GetKeyState(Key.NumberPad5);
				state.NumberPad6 = GetKeyState(Key.NumberPad6);
				state.Add = GetKeyState(Key.Add);
				state.NumberPad1 = GetKeyState(Key.NumberPad1);
				state.NumberPad2 = GetKeyState(Key.NumberPad2);
				state.NumberPad3 = GetKeyState(Key.NumberPad3);
				state.NumberPad0 = GetKeyState(Key.NumberPad0);
				state.Decimal = GetKeyState(Key.Decimal);
				state.F11 = GetKeyState(Key.F11);
				state.F12 = GetKeyState(Key.F12);
				state.F13 = GetKeyState(Key.F13);
				state.F14 = GetKeyState(Key.F14);
				state.F15 = GetKeyState(Key.F15);
				state.Kana = GetKeyState(Key.Kana);
				state.Convert = GetKeyState(Key.Convert);
				state.NonConvert = GetKeyState(Key.NoConvert);
				state.Underline = GetKeyState(Key.Underline);
				state.Kanji = GetKeyState(Key.Kanji);
				state.Stop = GetKeyState(Key.Stop);
				state.Execute = GetKeyState(Key.NumberPadEnter);
				state.RightControl = GetKeyState(Key.RightControl);
				state.Divide = GetKeyState(Key.Divide);
				state.Print = GetKeyState(Key.PrintScreen);
				state.RightAlt = GetKeyState(Key.RightAlt);
				state.Pause = GetKeyState(Key.Pause);
				state.Home = GetKeyState(Key.Home);
				state.Up = GetKeyState(Key.Up);
				state.PageUp = GetKeyState(Key.PageUp);
				state.Left = GetKeyState(Key.Left);
				state.Right = GetKeyState(Key.Right);
				state.End = GetKeyState(Key.End);
				state.Down = GetKeyState(Key.Down);
				state.PageDown = GetKeyState(Key.PageDown);
				state.Insert = GetKeyState(Key.Insert);
				state.Delete = GetKeyState(Key.Delete);
				state.LeftWindows = GetKeyState(Key.LeftWindowsKey);
				state.RightWindows = GetKeyState(Key.RightWindowsKey);
				state.Application = GetKeyState(Key.Applications);
				state.Sleep = GetKeyState(Key.Sleep);
			}
			return state;
		}
		public MouseState MouseGetState()
		{
			var state = new MouseState();
			// IsConnected reflects only whether the mouse device was created. When ReadMouse
			// fails, nothing else is filled in and the pending wheel delta is kept for the next
			// call.
			state.IsConnected = mouse != null;
			if (ReadMouse())
			{
				state.X = mouseX;
				state.Y = mouseY;
				state.Wheel = mouseWheel;
				// Clearing after reporting makes each wheel value count once. Deltas arriving
				// between reads replace one another, e.g. two events of 120 report 120.
				mouseWheel = 0;
				state.LeftButton = mouseState.Buttons[0] ? ButtonState.Pressed : ButtonState.Released;
				state.RightButton = mouseState.Buttons[1] ? ButtonState.Pressed : ButtonState.Released;
				state.MiddleButton = mouseState.Buttons[2] ? ButtonState.Pressed : ButtonState.Released;
			}
			return state;
		}
		/// <summary>
		/// Reads the XInput controller for the slot and copies buttons, D-pad, triggers and sticks
		/// into that slot's cached state, which is then returned.
		/// </summary>
		public GamePadState GamePadGetState(PlayerIndex playerIndex)
		{
			int index = (int)playerIndex;
			gamePadState[index].IsConnected = controllers[index].IsConnected;
			if (gamePadState[index].IsConnected)
			{
				SharpDX.XInput.State state = controllers[index].GetState();
				// A button is Pressed when its flag bit is set in the Buttons mask, e.g. a mask
				// holding A and Start marks those two pressed and the rest released.
				gamePadState[index].Buttons.A = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.A) == SharpDX.XInput.GamepadButtonFlags.A ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].Buttons.B = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.B) == SharpDX.XInput.GamepadButtonFlags.B ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].Buttons.X = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.X) == SharpDX.XInput.GamepadButtonFlags.X ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].Buttons.Y = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.Y) == SharpDX.XInput.GamepadButtonFlags.Y ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].Buttons.RightShoulder = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.RightShoulder) == SharpDX.XInput.GamepadButtonFlags.RightShoulder ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].Buttons.LeftShoulder = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.LeftShoulder) == SharpDX.XInput.GamepadButtonFlags.LeftShoulder ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].Buttons.RightStick = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.RightThumb) == SharpDX.XInput.GamepadButtonFlags.RightThumb ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].Buttons.LeftStick = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.LeftThumb) == SharpDX.XInput.GamepadButtonFlags.LeftThumb ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].Buttons.Start = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.Start) == SharpDX.XInput.GamepadButtonFlags.Start ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].Buttons.Back = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.Back) == SharpDX.XInput.GamepadButtonFlags.Back ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].DPad.Right = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.DPadRight) == SharpDX.XInput.GamepadButtonFlags.DPadRight ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].DPad.Left = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.DPadLeft) == SharpDX.XInput.GamepadButtonFlags.DPadLeft ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].DPad.Up = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.DPadUp) == SharpDX.XInput.GamepadButtonFlags.DPadUp ? ButtonState.Pressed : ButtonState.Released;
				gamePadState[index].DPad.Down = (state.Gamepad.Buttons & SharpDX.XInput.GamepadButtonFlags.DPadDown) == SharpDX.XInput.GamepadButtonFlags.DPadDown ? ButtonState.Pressed : ButtonState.Released;
				// Triggers arrive as 0..255 and are scaled to 0..1, e.g. 128 gives about 0.502.
				gamePadState[index].Triggers.Right = state.Gamepad.RightTrigger / 255f;
				gamePadState[index].Triggers.Left = state.Gamepad.LeftTrigger / 255f;
				// A stick axis whose magnitude is at or below the threshold reads 0. Beyond it,
				// the raw value is divided by ThumbMaxValue without rescaling, e.g. right X of
				// 4000 reads 0 while 8000 reads about 0.244.
				const float XInputRightThumbDeadZone = 4344f;
				gamePadState[index].ThumbSticks.Right.X = (state.Gamepad.RightThumbX > XInputRightThumbDeadZone || state.Gamepad.RightThumbX < -XInputRightThumbDeadZone) ? state.Gamepad.RightThumbX / (float)ThumbMaxValue : 0f;
				gamePadState[index].ThumbSticks.Right.Y = (state.Gamepad.RightThumbY > XInputRightThumbDeadZone || state.Gamepad.RightThumbY < -XInputRightThumbDeadZone) ? state.Gamepad.RightThumbY / (float)ThumbMaxValue : 0f;
				// The left stick uses a smaller threshold, so left X of 4000 already passes and
				// reads about 0.122.
				const float XInputLeftThumbDeadZone = 3924f;
				gamePadState[index].ThumbSticks.Left.X = (state.Gamepad.LeftThumbX > XInputLeftThumbDeadZone || state.Gamepad.LeftThumbX < -XInputLeftThumbDeadZone) ? state.Gamepad.LeftThumbX / (float)ThumbMaxValue : 0f;
				gamePadState[index].ThumbSticks.Left.Y = (state.Gamepad.LeftThumbY > XInputLeftThumbDeadZone || state.Gamepad.LeftThumbY < -XInputLeftThumbDeadZone) ? state.Gamepad.LeftThumbY / (float)ThumbMaxValue : 0f;
			}
			return gamePadState[index];
		}
		/// <summary>
		/// Returns false for a slot beyond the controller array. Otherwise it clamps each motor
		/// speed to 0..1, scales it to 0..65535 and reports whether XInput returned Ok, e.g. 0.5
		/// becomes 32767 after truncation.
		/// </summary>
		public bool SetGamePadGetVibration(PlayerIndex playerIndex, float leftMotor, float leftTrigger, float rightMotor, float rightTrigger)
		{
			int index = (int)playerIndex;
			if (index >= controllers.Length)
			{
				return false;
			}
			leftMotor = WaveEngine.Common.Math.MathHelper.Clamp(leftMotor, 0f, 1f);
			rightMotor = WaveEngine.Common.Math.MathHelper.Clamp(rightMotor, 0f, 1f);
			SharpDX.XInput.Controller controller = controllers[index];
			SharpDX.Result result = controller.SetVibration(new SharpDX.XInput.Vibration()
			{
				LeftMotorSpeed = (ushort)(65535f * leftMotor),
				RightMotorSpeed = (ushort)(65535f * rightMotor),
			});
			return (result == SharpDX.Result.Ok);
		}
		/// <summary>
		/// Emulates a single touch with id 0, using the left button of the last mouse snapshot and
		/// the Form cursor position.
		/// </summary>
		public void TouchPanelGetState(ref TouchPanelState state)
		{
			state.IsConnected = mouse != null;
			// Before the first ReadMouse there is no snapshot, and the touch state is left as it
			// was.
			if (mouseState != null)
			{
				bool isPressed = mouseState.Buttons[0];
				if (isPressed)
				{
					// Called on every poll while the button is held, each time with the current
					// cursor position.
					state.AddTouchLocation(0, mouseX, mouseY);
				}
				else
				{
					// Removal is attempted only when the panel holds at least one touch, so a
					// release with an empty panel changes nothing.
					if (state.Count > 0)
					{
						state.RemoveTouchLocation(0);
					}
				}
			}
		}
		/// <summary>
		/// Always reports a compass that is not connected, in a new state on each call.
		/// </summary>
		public CompassState CompassGetState()
		{
			return new CompassState()
			{
				IsConnected = false,
			};
		}
		public bool GyroscopeExist()
		{
			return false;
		}
		/// <summary>
		/// Stores a new state marked not connected; GyroscopeGetState returns whatever was stored
		/// last.
		/// </summary>
		public void StartGyroscope()
		{
			gyroscopeState = new GyroscopeState();
			gyroscopeState.IsConnected = false;
		}
		public void StopGyroscope()
		{
		}
		public GyroscopeState GyroscopeGetState()
		{
			return gyroscopeState;
		}
		/// <summary>
		/// Maps one DirectInput key in the current keyboardState snapshot to Pressed or Released.
		/// </summary>
		private ButtonState GetKeyState(Key key)
		{
			if (keyboardState.IsPressed(key))
			{
				return ButtonState.Pressed;
			}
			return ButtonState.Released;
		}
		private void Form_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Converts the mouse input to default resolution bounds
			if (adapter.FullScreen)
			{
				// In full screen, form-relative coordinates are scaled into the adapter's
				// resolution, e.g. a form 1920 wide with adapter Width 1280 maps X 960 to 0.5 ×
				// 1280 = 640. In a window, they pass through unchanged.
				var winSize = adapter.GraphicsDevice.Form.Bounds;
				mouseX = (int)((e.X / (float)winSize.Width) * adapter.Width);
				mouseY = (int)((e.Y / (float)winSize.Height) * adapter.Height);
			}
			else
			{
				mouseX = e.X;
				mouseY = e.Y;
			}
		}
		private void Form_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Assignment, not accumulation: only the last wheel event before a read is reported.
			mouseWheel = e.Delta;
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Refreshes keyboardState and returns whether callers may read it. A failing
		/// GetCurrentState is turned into its result code. A lost or unacquired device triggers
		/// Acquire, and the call still returns true with the snapshot just created, so every key
		/// reads released for that call. Any other error returns false.
		/// </summary>
		private bool ReadKeyboard()
		{
			if (isActive)
			{
				if (keyboard == null)
				{
					return false;
				}
				var resultCode = SharpDX.DirectInput.ResultCode.Ok;
				// make space for the new data in STATE structure
				keyboardState = new SharpDX.DirectInput.KeyboardState();
				try
				{
					keyboard.GetCurrentState(ref keyboardState);
				}
				catch (SharpDX.SharpDXException ex)
				{
					resultCode = ex.Descriptor;
				}
				try
				{
					if (resultCode == SharpDX.DirectInput.ResultCode.InputLost || resultCode == SharpDX.DirectInput.ResultCode.NotAcquired)
					{
						// Either the Keyboard lost input ,or it has not been acquired. We get an attempt to acquire the Keyboard
						keyboard.Acquire();
					}
					else if (resultCode != SharpDX.DirectInput.ResultCode.Ok)
					{
						// We met a serious issue - device is unavailable
						return false;
					}
				}
				catch (SharpDX.SharpDXException ex)
				{
					// We tried to get access to ReadOnly Keyboard ignore it
					if (ex.Descriptor == SharpDX.DirectInput.ResultCode.ReadOnly)
					{
						// continue working, ignore write access
						return true;
					}
					// The Acquire error code replaces resultCode so the check below decides: lost
					// or unacquired tries Acquire once more, and anything else returns false.
					resultCode = ex.Descriptor;
				}
				catch (Exception)
				{
					// We met a serious issue - device is unavailable
					return false;
				}
				if (resultCode == SharpDX.DirectInput.ResultCode.InputLost || resultCode == SharpDX.DirectInput.ResultCode.NotAcquired)
				{
					// Either the Keyboard lost input ,or it has not been acquired. We get an attempt to acquire the Keyboard
					keyboard.Acquire();
				}
				else if (resultCode != SharpDX.DirectInput.ResultCode.Ok)
				{
					// We met a serious issue - device is unavailable
					return false;
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Same polling and reacquisition sequence as ReadKeyboard, applied to the mouse device and
		/// mouseState.
		/// </summary>
		private bool ReadMouse()
		{
			if (isActive)
			{
				if (mouse == null)
				{
					return false;
				}
				var resultCode = SharpDX.DirectInput.ResultCode.Ok;
				// make space for the new data in STATE structure
				mouseState = new SharpDX.DirectInput.MouseState();
				try
				{
					mouse.GetCurrentState(ref mouseState);
				}
				catch (SharpDX.SharpDXException ex)
				{
					resultCode = ex.Descriptor;
				}
				try
				{
					if (resultCode == SharpDX.DirectInput.ResultCode.InputLost || resultCode == SharpDX.DirectInput.ResultCode.NotAcquired)
					{
						// Either the Mouse lost input ,or it has not been acquired. We get an attempt to acquire the Mouse
						mouse.Acquire();
					}
					else if (resultCode != SharpDX.DirectInput.ResultCode.Ok)
					{
						// We met a serious issue - device is unavailable
						return false;
					}
				}
				catch (SharpDX.SharpDXException ex)
				{
					// We tried to get access to ReadOnly Mouse ignore it
					if (ex.Descriptor == SharpDX.DirectInput.ResultCode.ReadOnly)
					{
						// continue working, ignore write access
						return true;
					}
					resultCode = ex.Descriptor;
				}
				catch (Exception)
				{
					// We met a serious issue - device is unavailable
					return false;
				}
				if (resultCode == SharpDX.DirectInput.ResultCode.InputLost || resultCode == SharpDX.DirectInput.ResultCode.NotAcquired)
				{
					// Either the Mouse lost input ,or it has not been acquired. We get an attempt to acquire the Mouse
					mouse.Acquire();
				}
				else if (resultCode != SharpDX.DirectInput.ResultCode.Ok)
				{
					// We met a serious issue - device is unavailable
					return false;
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Cleanup runs once, and disposed is set only on the disposing path. Handlers are removed
		/// with new delegate instances, which works because delegate equality compares target and
		/// method.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (adapter.GraphicsDevice.Form != null)
					{
						adapter.GraphicsDevice.Form.MouseMove -= new System.Windows.Forms.MouseEventHandler(Form_MouseMove);
						adapter.GraphicsDevice.Form.MouseWheel -= new System.Windows.Forms.MouseEventHandler(Form_MouseWheel);
					}
					if (mouse != null)
					{
						// The device is unacquired before it is disposed, and the field is nulled
						// so later ReadMouse and ReadKeyboard calls return false.
						mouse.Unacquire();
						mouse.Dispose();
						mouse = null;
					}
					if (keyboard != null)
					{
						keyboard.Unacquire();
						keyboard.Dispose();
						keyboard = null;
					}
					disposed = true;
				}
			}
		}
		/// <summary>
		/// While inactive, ReadKeyboard and ReadMouse return false without touching the devices, so
		/// the getters report default states and the wheel delta is held.
		/// </summary>
		internal void Deactivate()
		{
			isActive = false;
		}
		internal void Activate()
		{
			isActive = true;
		}
	}
}
