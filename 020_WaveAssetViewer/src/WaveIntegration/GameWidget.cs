namespace WaveAssetViewer.WaveIntegration
{
    using System;
    using Gdk;
    using Gtk;
    using WaveAssetViewer.Viewport;
    using WaveEngine.Common.Input;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// The viewer's engine view: a widget with its own window that draws the frames its
    /// <see cref="GameApp"/> renders into a framebuffer of its own. The game starts when the
    /// widget is realized, so the window's <see cref="Initialized"/> handlers are in place; a size
    /// change resizes its framebuffer, and a timer on the GTK loop asks for a frame about sixty
    /// times a second while the widget is drawable. The mouse over the widget is the engine's
    /// mouse (a model turns while dragged).
    /// </summary>
    public class GameWidget : DrawingArea
    {
        /// <summary>
        /// Milliseconds between two frames.
        /// </summary>
        private const uint FrameInterval = 16;

        private GameApp gameApp;

        private uint timer;

        private byte[] frame;

        /// <summary>
        /// Initializes a new instance of the <see cref="GameWidget"/> class.
        /// </summary>
        public GameWidget()
        {
            this.DoubleBuffered = false;
            this.Events |= EventMask.ButtonPressMask | EventMask.ButtonReleaseMask | EventMask.PointerMotionMask;
        }

        /// <summary>
        /// Raised once the game has been created and initialized.
        /// </summary>
        public event EventHandler<Game> Initialized;

        /// <inheritdoc />
        protected override void OnRealized()
        {
            base.OnRealized();
            if (this.gameApp == null)
            {
                this.gameApp = new GameApp(Math.Max(1, this.Allocation.Width), Math.Max(1, this.Allocation.Height));
                this.gameApp.Initialized += (s, game) => this.Initialized?.Invoke(this, game);
                this.gameApp.Run();
                this.timer = GLib.Timeout.Add(FrameInterval, this.OnFrame);

                // Only this widget writes the engine's mouse.
                WaveServices.Input.IsEnabled = false;
            }
        }

        /// <summary>
        /// Renders one frame and shows it.
        /// </summary>
        /// <returns>True, so the timer goes on.</returns>
        private bool OnFrame()
        {
            if (this.gameApp != null && this.IsDrawable)
            {
                this.frame = this.gameApp.RenderFrame();
                this.QueueDraw();
            }

            return true;
        }

        /// <inheritdoc />
        protected override void OnSizeAllocated(Gdk.Rectangle allocation)
        {
            base.OnSizeAllocated(allocation);
            int width = Math.Max(1, allocation.Width);
            int height = Math.Max(1, allocation.Height);
            if (this.gameApp != null && (width != this.gameApp.Width || height != this.gameApp.Height))
            {
                this.gameApp.ResizeScreen(width, height);
                this.frame = null;
            }
        }

        /// <inheritdoc />
        protected override bool OnExposeEvent(EventExpose evnt)
        {
            if (this.frame != null && this.frame.Length == this.gameApp.Width * this.gameApp.Height * 4)
            {
                // Each pixel is R, G, B and a fourth byte that this call skips.
                this.GdkWindow.DrawRgb32Image(this.Style.BlackGC, 0, 0, this.gameApp.Width, this.gameApp.Height, RgbDither.None, this.frame, this.gameApp.Width * 4);
            }

            return true;
        }

        /// <inheritdoc />
        protected override bool OnButtonPressEvent(EventButton evnt)
        {
            return this.SetMouse(evnt.Button == 1 ? ButtonState.Pressed : (ButtonState?)null, evnt.X, evnt.Y);
        }

        /// <inheritdoc />
        protected override bool OnButtonReleaseEvent(EventButton evnt)
        {
            return this.SetMouse(evnt.Button == 1 ? ButtonState.Release : (ButtonState?)null, evnt.X, evnt.Y);
        }

        /// <inheritdoc />
        protected override bool OnMotionNotifyEvent(EventMotion evnt)
        {
            return this.SetMouse(null, evnt.X, evnt.Y);
        }

        /// <inheritdoc />
        protected override void OnDestroyed()
        {
            if (this.timer != 0)
            {
                GLib.Source.Remove(this.timer);
                this.timer = 0;
            }

            if (this.gameApp != null)
            {
                this.gameApp.Dispose();
                this.gameApp = null;
            }

            base.OnDestroyed();
        }

        private bool SetMouse(ButtonState? leftButton, double x, double y)
        {
            if (this.gameApp != null)
            {
                var input = WaveServices.Input;
                input.MouseState.X = (int)x;
                input.MouseState.Y = (int)y;
                input.MouseState.LeftButton = leftButton ?? input.MouseState.LeftButton;
            }

            return true;
        }
    }
}
