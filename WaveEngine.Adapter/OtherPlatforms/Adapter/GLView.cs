/*
 * Hosts the engine's OpenGL rendering and input inside a macOS view. The constructor installs its
 * own pixel format and GL context into the base view, plus a second context that shares with it.
 * Activate and Deactivate start and stop the base frame loop. The first active update or draw
 * frame creates the adapter from the stored size; update frames also call parent.Initialize when
 * they create it. After that, every frame forwards to the parent's Update or Draw. Mouse and
 * keyboard events are written into the adapter's input manager and are dropped until the adapter
 * exists.
 */
using System;
using System.Reflection;
using AppKit;
using CoreGraphics;
using Foundation;
using OpenTK;
using OpenTK.Platform.MacOS;
using WaveEngine.Adapter.Graphics;
using WaveEngine.Adapter.Input;
using WaveEngine.Common.Input;
using WaveEngine.Common;
using WaveEngine.Framework.Physics2D;

namespace WaveEngine.Adapter
{
    /// <summary>
    /// Exposes the class to the Objective-C runtime under the name GLView, so native code and nib
    /// files can refer to it by that name.
    /// </summary>
    [Register("GLView")]
    class GLView : MonoMacGameView
    {
        /// <summary>
        /// The application that owns this view; it receives Initialize, Update and Draw, and the
        /// constructor stores this view back into its OGLView property.
        /// </summary>
        private Application parent;
        /// <summary>
        /// Null until the first update or draw frame runs while the view is active; input
        /// handlers ignore events that arrive before then.
        /// </summary>
        private IAdapter adapter;
        /// <summary>
        /// The adapter's input manager cast to the concrete InputManager type. InitAdapter sets it
        /// in the same step as the adapter, so a null here means no adapter yet; the mouse handlers
        /// test it for that reason.
        /// </summary>
        private InputManager inputManager;

        /// <summary>
        /// Size captured from the constructor rectangle or a resize before the adapter exists, used
        /// only when the adapter is first created; later resizes are pushed through OnResize.
        /// </summary>
        int screenWidth;
        int screenHeight;

        /// <summary>
        /// Starts true. While it is true, OnUpdateFrame and OnRenderFrame return at once. It also
        /// makes repeated Activate or Deactivate calls do nothing, so Run and Stop are not called
        /// twice in a row.
        /// </summary>
        bool isPaused;

        /// <summary>
        /// Number of maximum frames per second
        /// </summary>
        public int FrameRate
        {
            // Activate reads this only when it starts the loop. A change made while the view is
            // running takes effect only after Deactivate and a new Activate.
            get;
            set;
        }

        /// <summary>
        /// Get the Adapter of this View
        /// </summary>
        public IAdapter Adapter
        {
            // Null until the first active frame has called InitAdapter.
            get { return this.adapter; }
        }

        /// <summary>
        /// Created with the main context as its share context. GL objects such as textures and
        /// buffers that are created while this context is current can therefore also be used from
        /// the main context.
        /// </summary>
        public NSOpenGLContext BgContext { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GLView"/> class.
        /// </summary>
        /// <param name="application">The game parent.</param>
        public GLView(Application application,CGRect rectangle) : base(rectangle)
        {
             // Setting OGLView here means any caller that constructs the view has already wired it
             // into the application.
             this.parent = application;
             this.parent.OGLView = this;
        
            // The rectangle size is truncated to whole pixels, so 800.0 by 600.0 gives 800 and
            // 600. InitAdapter uses these values unless a resize replaces them first.
            this.screenWidth = (int)rectangle.Width;
            this.screenHeight = (int)rectangle.Height;

            this.FrameRate = 60;
            // Starting paused means no frame reaches the parent until Activate is called.
            this.isPaused = true;

            // Requests a hardware-accelerated format with no software fallback, double buffering,
            // 32-bit color, a 24-bit depth buffer and an 8-bit stencil buffer.
            var format = new NSOpenGLPixelFormat(

                 NSOpenGLPixelFormatAttribute.Accelerated,
                 NSOpenGLPixelFormatAttribute.NoRecovery,
                 NSOpenGLPixelFormatAttribute.DoubleBuffer,
                  NSOpenGLPixelFormatAttribute.ColorSize,32,
                 NSOpenGLPixelFormatAttribute.DepthSize,24,
                 NSOpenGLPixelFormatAttribute.StencilSize,8
                );

            // Overwrites the base view's private pixelFormat field through reflection, so the base
            // view uses this format. If the field does not exist, GetField returns null and
            // SetValue throws a NullReferenceException.
            typeof(MonoMacGameView).GetField("pixelFormat", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, format);
            
            var nSOpenGLContext = new NSOpenGLContext(format, null);
            // Replaces the base view's private GL context with one built from the same format,
            // under the same field-name rule as the line above.
            typeof(MonoMacGameView).GetField("openGLContext", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, nSOpenGLContext);
            
            // Makes the new context current on the calling thread, so GL calls made on this thread
            // from here on go to it.
            nSOpenGLContext.MakeCurrentContext();

            // Must be created after the main context exists, because it is passed as the share
            // context.
            this.BgContext = new NSOpenGLContext(format, nSOpenGLContext);
        }

        /// <summary>
        /// Activates the rendering in the view.
        /// </summary>
        public void Activate()
        {
            // Acts only when the view is paused, so calling Activate twice does not start a second
            // loop.
            if (this.isPaused == true)
            {
                // With the default of 60, the base Run receives 60.0 as its rate.
                var framerate = (double)this.FrameRate;

                this.Run(framerate);

                this.isPaused = false;
            }
        }

        /// <summary>
        /// Deactivates the rendering in the view.
        /// </summary>
        public void Deactivate()
        {
            if (this.isPaused == false)
            {
                // The flag is set before Stop, so any frame callback that still arrives while the
                // loop stops returns early.
                this.isPaused = true;

                this.Stop();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // A resize that arrives before the first frame has created the adapter only updates
            // the size the adapter is created with.
            base.OnResize(e);

            // The cast always succeeds, because InitAdapter is the only place that assigns the
            // adapter and it always creates an Adapter. The frame size is truncated to int before
            // it is passed on.
            if (this.adapter != null)
            {
                ((Adapter)adapter).SizeChanged((int)Frame.Width, (int)Frame.Height);
            }
            else
            {
                // Stored only so that InitAdapter builds the adapter at the latest size.
                this.screenWidth = (int)Frame.Width;
                this.screenHeight = (int)Frame.Height;
            }
        }

        /// <summary>
        /// Call the Update method of Engine.
        /// </summary>
        protected override void OnUpdateFrame(FrameEventArgs e)
        {
            // Nothing runs while the view is deactivated, including adapter creation.
            if (this.isPaused == true)
            {
                return;
            }

            // The first active update creates the adapter and then initializes the parent. The
            // game is therefore initialized before it receives its first Update.
            if (this.adapter == null)
            {
                this.InitAdapter();

                this.parent.Initialize();
            }

            // The base call raises the view's UpdateFrame event, so subscribers run before
            // parent.Update below.
            base.OnUpdateFrame(e);

            // e.Time is in seconds; for example, 0.0167 becomes a TimeSpan of about 16.7 ms.
            this.parent.Update(TimeSpan.FromSeconds(e.Time));
        }

        protected override void OnRenderFrame(FrameEventArgs e)
        {
            if (this.isPaused == true)
            {
                return;
            }

            // The base call raises RenderFrame before the adapter check, so RenderFrame
            // subscribers run even on a frame that creates the adapter.
            base.OnRenderFrame(e);

            // Creates the adapter if a draw arrives before any update. Only OnUpdateFrame calls
            // parent.Initialize, and only when it is the path that creates the adapter.
            if (this.adapter == null)
            {
                this.InitAdapter();
            }

            this.parent.Draw(TimeSpan.FromSeconds(e.Time));
        }

        private void InitAdapter()
        {
            // Uses the size from the constructor or from a resize that came before the adapter
            // existed.
            this.adapter = new Adapter(this.screenWidth, this.screenHeight, this);
            this.inputManager = (InputManager)this.adapter.InputManager;
        }

        /// <summary>
        /// Together with BecomeFirstResponder returning true, this lets the view become first
        /// responder, so AppKit sends it KeyDown and KeyUp.
        /// </summary>
        public override bool AcceptsFirstResponder()
        {
            return true;
        }

        public override bool BecomeFirstResponder()
        {
            return true;
        }

        private enum MouseButtonType
        {
            Right = 0,
            Left = 1,
            Middle = 2,
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // The left button is reported as index 0.
            if (this.inputManager == null) return;
            this.inputManager.UpdateMouseButtonState(0, ButtonState.Pressed);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (this.inputManager == null) return;
            this.inputManager.UpdateMouseButtonState(0, ButtonState.Release);
        }

        /// <summary>
        /// The right button is reported as index 1.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            if (this.inputManager == null) return;
            this.inputManager.UpdateMouseButtonState(1, ButtonState.Pressed);
        }

        public override void RightMouseUp(NSEvent theEvent)
        {
            if (this.inputManager == null) return;
            this.inputManager.UpdateMouseButtonState(1, ButtonState.Release);
        }

        /// <summary>
        /// Any other button is reported as index 2.
        /// </summary>
        public override void OtherMouseDown(NSEvent theEvent)
        {
            if (this.inputManager == null) return;
            this.inputManager.UpdateMouseButtonState(2, ButtonState.Pressed);
        }

        public override void OtherMouseUp(NSEvent theEvent)
        {
            if (this.inputManager == null) return;
            this.inputManager.UpdateMouseButtonState(2, ButtonState.Release);
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            // The location is in window coordinates, whose origin is at the bottom-left with y
            // rising upward, and it is truncated to int. Index -1 marks a move with no button
            // held.
            var location = theEvent.LocationInWindow;
            if (this.inputManager == null) return;
            this.inputManager.UpdateMousePosition(-1, (int)location.X, (int)location.Y);
        }

        public override void MouseDragged(NSEvent theEvent)
        {
            var location = theEvent.LocationInWindow;
            if (this.inputManager == null) return;
            // Drags report the position under the index of the held button: 0 here, 1 for right
            // drags and 2 for other buttons.
            this.inputManager.UpdateMousePosition(0, (int)location.X, (int)location.Y);
        }

        public override void RightMouseDragged(NSEvent theEvent)
        {
            var location = theEvent.LocationInWindow;
            if (this.inputManager == null) return;
            this.inputManager.UpdateMousePosition(1, (int)location.X, (int)location.Y);
        }

        public override void OtherMouseDragged(NSEvent theEvent)
        {
            var location = theEvent.LocationInWindow;
            if (this.inputManager == null) return;
            this.inputManager.UpdateMousePosition(2, (int)location.X, (int)location.Y);
        }

        public override void KeyDown(NSEvent theEvent)
        {
            // KeyCode is the hardware virtual key code, cast to NSKey. While a key is held,
            // repeated KeyDown events set Pressed again, which leaves the state unchanged.
            this.UpdateKeyState((NSKey)theEvent.KeyCode, ButtonState.Pressed);
        }

        public override void KeyUp(NSEvent theEvent)
        {
            this.UpdateKeyState((NSKey)theEvent.KeyCode, ButtonState.Release);
        }

        private void UpdateKeyState(NSKey code, ButtonState state)
        {
            // Checks the adapter rather than the cached inputManager; InitAdapter sets both in the
            // same step.
            if (this.adapter == null) return;
            // Each case sets one field of the current keyboard state. Codes with no case are
            // ignored.
            switch (code)
            {
                case NSKey.A:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.A = state;
                    break;
                case NSKey.B:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.B = state;
                    break;
                case NSKey.Backslash:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.BackSlash = state;
                    break;
                case NSKey.Slash:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Slash = state;
                    break;
                case NSKey.Period:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Period = state;
                    break;
                case NSKey.Comma:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Comma = state;
                    break;
                case NSKey.Semicolon:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Semicolon = state;
                    break;
                case NSKey.C:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.C = state;
                    break;
                case NSKey.CapsLock:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.CapitalLock = state;
                    break;
                case NSKey.D:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.D = state;
                    break;
                // NSKey.Delete is the main delete key; NSKey.ForwardDelete has no case.
                case NSKey.Delete:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Delete = state;
                    break;
                case NSKey.D0:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Number0 = state;
                    break;
                case NSKey.D1:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Number1 = state;
                    break;
                case NSKey.D2:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Number2 = state;
                    break;
                case NSKey.D3:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Number3 = state;
                    break;
                case NSKey.D4:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Number4 = state;
                    break;
                case NSKey.D5:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Number5 = state;
                    break;
                case NSKey.D6:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Number6 = state;
                    break;
                case NSKey.D7:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Number7 = state;
                    break;
                case NSKey.D8:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Number8 = state;
                    break;
                case NSKey.D9:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Number9 = state;
                    break;
                case NSKey.DownArrow:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Down = state;
                    break;
                case NSKey.E:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.E = state;
                    break;
                // Only the keypad Enter key sets Enter; NSKey.Return has no case.
                case NSKey.KeypadEnter:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Enter = state;
                    break;
                case NSKey.Escape:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Escape = state;
                    break;
                case NSKey.F:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F = state;
                    break;
                case NSKey.F1:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F1 = state;
                    break;
                case NSKey.F10:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F10 = state;
                    break;
                case NSKey.F11:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F11 = state;
                    break;
                case NSKey.F12:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F12 = state;
                    break;
                case NSKey.F2:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F2 = state;
                    break;
                case NSKey.F3:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F3 = state;
                    break;
                case NSKey.F4:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F4 = state;
                    break;
                case NSKey.F5:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F5 = state;
                    break;
                case NSKey.F6:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F6 = state;
                    break;
                case NSKey.F7:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F7 = state;
                    break;
                case NSKey.F8:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F8 = state;
                    break;
                case NSKey.F9:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.F9 = state;
                    break;
                case NSKey.G:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.G = state;
                    break;
                case NSKey.H:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.H = state;
                    break;
                case NSKey.I:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.I = state;
                    break;
                case NSKey.J:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.J = state;
                    break;
                case NSKey.K:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.K = state;
                    break;
                case NSKey.L:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.L = state;
                    break;
                case NSKey.LeftArrow:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Left = state;
                    break;
                // The unqualified Option, Control and Shift codes set the Left fields, and their
                // Right codes set the Right fields.
                case NSKey.Option:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.LeftAlt = state;
                    break;
                case NSKey.Control:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.LeftControl = state;
                    break;
                case NSKey.Shift:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.LeftShift = state;
                    break;
                // The Command key is stored in the LeftWindows field.
                case NSKey.Command:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.LeftWindows = state;
                    break;
                case NSKey.M:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.M = state;
                    break;
                case NSKey.N:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.N = state;
                    break;
                case NSKey.O:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.O = state;
                    break;
                case NSKey.P:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.P = state;
                    break;
                case NSKey.Q:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Q = state;
                    break;
                case NSKey.R:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.R = state;
                    break;
                case NSKey.RightArrow:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Right = state;
                    break;
                case NSKey.RightOption:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.RightAlt = state;
                    break;
                case NSKey.RightControl:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.RightControl = state;
                    break;
                case NSKey.RightShift:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.RightShift = state;
                    break;
                case NSKey.S:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.S = state;
                    break;
                case NSKey.Space:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Space = state;
                    break;
                // The minus key is stored in the Subtract field.
                case NSKey.Minus:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Subtract = state;
                    break;
                case NSKey.T:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.T = state;
                    break;
                case NSKey.Tab:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Tab = state;
                    break;
                case NSKey.U:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.U = state;
                    break;
                case NSKey.UpArrow:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Up = state;
                    break;
                case NSKey.V:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.V = state;
                    break;
                case NSKey.W:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.W = state;
                    break;
                case NSKey.X:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.X = state;
                    break;
                case NSKey.Y:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Y = state;
                    break;
                case NSKey.Z:
                    ((InputManager)this.adapter.InputManager).CurrentKeyboardState.Z = state;
                    break;
            }
        }
    }
}
