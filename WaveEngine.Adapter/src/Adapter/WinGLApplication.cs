using OpenTK;
using OpenTK.Graphics;
using System;
using System.IO;
using System.Reflection;
using WaveEngine.Common;
using System.Drawing;
using WaveEngine.Common.Input;
using WaveEngine.Adapter.Input;

namespace WaveEngine.Adapter
{
    /// <summary>
    /// Base application hosting a game in an OpenGL window on Windows.
    /// </summary>
    public abstract class WinGLApplication : IApplication
    {
        /// <summary>
        /// The application's own flag; the window only changes in RefreshFullScreen.
        /// </summary>
        private bool fullScreen;

        private GameWindow window;

        private string windowTitle;

        /// <summary>
        /// Client size remembered on entering fullscreen and restored on leaving it.
        /// </summary>
        private Size preFullScreenSize;
        /// <summary>
        /// Initializes a new instance of the <see cref="WinGLApplication"/> class.
        /// </summary>
        public WinGLApplication()
        {
            // Defaults used by Run: fixed 60 updates and renders per second in an 800x600 window.
            // Subclasses may change them before Run.
            this.IsFixedTimeStep = true;
            this.windowTitle = "OpenGL";
            this.FixedStep = 60;
            this.Width = 800;
            this.Height = 600;
        }

        /// <summary>
        /// Gets the adapter.
        /// </summary>
        /// <value>The adapter.</value>
        public IAdapter Adapter { get; set; }

        /// <summary>
        /// Gets or sets the title of the window.
        /// </summary>
        /// <value>The title of the window.</value>
        public string WindowTitle
        {
            get
            {
                return this.windowTitle;
            }

            set
            {
                this.windowTitle = value;

                // Before Run there is no window, so the title is kept and applied when the window
                // is created.
                if (this.window != null)
                {
                    this.window.Title = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is fixed time step.
        /// </summary>
        /// <value><c>true</c> if this instance is fixed time step; otherwise, <c>false</c>.</value>
        public bool IsFixedTimeStep { get; protected set; }

        /// <summary>
        /// Gets the fixed step.
        /// </summary>
        /// <value>The fixed step.</value>
        public int FixedStep { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="WinGLApplication" /> is fullscreen.
        /// </summary>
        /// <value><c>true</c> if fullscreen; otherwise, <c>false</c>.</value>
        public bool FullScreen
        {
            get { return this.fullScreen; }
            set
            {
                if (this.fullScreen != value)
                {
                    this.fullScreen = value;

                    if (this.Adapter != null)
                    {
                        this.Adapter.FullScreen = value;
                    }

                    // Before Run there is no window, so the flag is kept and applied when the window
                    // is created.
                    if (this.window != null)
                    {
                        this.RefreshFullScreen();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the width of the window.
        /// </summary>
        /// <value>The width.</value>
        public int Width { get; protected set; }

        /// <summary>
        /// Gets the height of the window.
        /// </summary>
        /// <value>The height.</value>
        public int Height { get; protected set; }

        /// <summary>
        /// Gets the frame rate (FPS).
        /// </summary>
        /// <value>The frame rate.</value>
        public double FrameRate { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this application is the editor.
        /// </summary>
        /// <value><c>true</c> if this application is the editor; <c>false</c> otherwise.</value>
        public virtual bool IsEditor
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the execution mode of this application.
        /// </summary>
        /// <value>The execution mode.</value>
        public virtual ExecutionMode ExecutionMode
        {
            get
            {
                return ExecutionMode.Game;
            }
        }

        /// <summary>
        /// Runs this instance loop.
        /// </summary>
        public void Run()
        {
            // 24-bit depth and 8-bit stencil buffer; the empty color format leaves the color depth
            // to the platform default.
            this.window =
                new OpenTK.GameWindow( this.Width, this.Height, new GraphicsMode(ColorFormat.Empty, 24, 8));
            this.window.Title = this.windowTitle;

            this.window.RenderFrame += this.OnRenderFrame;
            this.window.Resize += this.OnResize;

            // Get the app icon
            Assembly entry = Assembly.GetEntryAssembly();
            // The icon must be embedded as "<entry assembly name>.Game.ico"; without it the stream
            // is null and the Icon constructor throws.
            Stream stream = entry.GetManifestResourceStream(entry.GetName().Name + ".Game.ico");

            this.window.Icon = new Icon(stream);

            // Must exist before Initialize so the game can reach graphics, input and the other
            // services.
            this.Adapter = new Adapter(this.Width, this.Height, this.window); 
            if (this.fullScreen)
            {
                this.Adapter.FullScreen = true;
                this.RefreshFullScreen();
            }

            this.Initialize();

            if (this.IsFixedTimeStep)
            {
                // Same rate for updates and renders, e.g. FixedStep 60 asks for 60 of each per
                // second.
                this.window.Run(this.FixedStep, this.FixedStep);
            }
            else
            {
                // Without arguments OpenTK runs as fast as it can.
                this.window.Run();
            }          
        }

        /// <summary>
        /// Exits this instance.
        /// </summary>
        public void Exit()
        {
            this.window.Close();            
        }

        /// <summary>
        /// Called when [activated].
        /// </summary>
        public virtual void OnActivated()
        {           
        }

        /// <summary>
        /// Called when [deactivate].
        /// </summary>
        public virtual void OnDeactivate()
        {            
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// Updates the specified elapsed time.
        /// </summary>
        /// <param name="elapsedTime">The elapsed time.</param>
        public abstract void Update(TimeSpan elapsedTime);

        /// <summary>
        /// Draws the specified elapsed time.
        /// </summary>
        /// <param name="elapsedTime">The elapsed time.</param>
        public abstract void Draw(TimeSpan elapsedTime);

        /// <summary>
        /// Releases unused resources.
        /// </summary>
        public virtual void Dispose()
        {            
        }

        /// <summary>
        /// Setting ClientSize raises Resize, which also reaches OnResize and the adapter.
        /// </summary>
        public void ResizeScreen(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.window.ClientSize = new Size(width, height);
        }

        private void OnResize(object sender, EventArgs e)
        {
            this.Width = this.window.ClientSize.Width;
            this.Height = this.window.ClientSize.Height;            
            ((Adapter)this.Adapter).SizeChanged(this.Width, this.Height);
        }

        /// <summary>
        /// The window context is made current each frame because a worker may have used the shared
        /// context on another thread.
        /// </summary>
        private void OnRenderFrame(object sender, FrameEventArgs e)
        {
            this.window.MakeCurrent();

            this.CheckMouse();

            // Update and Draw receive the same elapsed time from the render event.
            this.Update(TimeSpan.FromSeconds(e.Time));
            this.Draw(TimeSpan.FromSeconds(e.Time));
            
            this.window.SwapBuffers();            
        }

        /// <summary>
        /// Polls the mouse once per frame instead of using events.
        /// </summary>
        private void CheckMouse()
        {
            var inputManager = (InputManager)this.Adapter.InputManager;

            if (this.window.Focused)
            {
                //Handle movement
                OpenTK.Input.MouseState state = OpenTK.Input.Mouse.GetCursorState();
                Point screenpoint = new Point(state.X, state.Y);
                // Cursor state is in screen coordinates; it is mapped into the window's client
                // area.
                Point point = this.window.PointToClient(screenpoint);

                // Flips Y so 0 is at the bottom, e.g. client Y 100 in a 600-high window becomes
                // 500. Uses the client height, so borders and title bar are not counted.
                inputManager.UpdateMousePosition(-1, point.X, this.window.ClientSize.Height - point.Y);

                inputManager.UpdateMouseButtonState(MouseButtons.Left, state.LeftButton == OpenTK.Input.ButtonState.Pressed ? ButtonState.Pressed : ButtonState.Released);
                inputManager.UpdateMouseButtonState(MouseButtons.Right, state.RightButton == OpenTK.Input.ButtonState.Pressed ? ButtonState.Pressed : ButtonState.Released);
                inputManager.UpdateMouseButtonState(MouseButtons.Center, state.MiddleButton == OpenTK.Input.ButtonState.Pressed ? ButtonState.Pressed : ButtonState.Released);
            }
            else
            {
                inputManager.UpdateMouseButtonState(MouseButtons.Left, ButtonState.Released);
                inputManager.UpdateMouseButtonState(MouseButtons.Right, ButtonState.Released);
                inputManager.UpdateMouseButtonState(MouseButtons.Center, ButtonState.Released);
            }                
        }

        private void RefreshFullScreen()
        {
            if (this.fullScreen)
            {
                // Saved before the state change so leaving fullscreen can restore the windowed
                // size.
                this.preFullScreenSize.Width = this.Width;
                this.preFullScreenSize.Height = this.Height;
                this.window.WindowBorder = WindowBorder.Hidden;
                this.window.WindowState = WindowState.Fullscreen;
            }
            else
            {
                this.window.WindowBorder = WindowBorder.Resizable;
                this.window.WindowState = WindowState.Normal;
                this.window.ClientSize = this.preFullScreenSize;
            }
        }
    }
}
