using System;
using Gdk;
using Gtk;
using WaveEngine.Common.Input;
using WaveEngine.Framework.Services;
using WaveMaterialEditor.Viewport;

namespace WaveMaterialEditor.WaveIntegration
{
    /// <summary>
    /// Shows the material editor's game: its <see cref="GameApp"/> renders each frame into a
    /// framebuffer of its own and the widget draws the bytes. The game starts on the first timer
    /// tick at the widget's size, after the window has subscribed to <see cref="Initialized"/>;
    /// a timer on the GTK loop asks for a frame about sixty times a second while the widget is
    /// drawable and not minimized. The mouse over the widget is the engine's mouse.
    /// </summary>
    public class Viewport : DrawingArea
    {
        /// <summary>
        /// Milliseconds between two frames.
        /// </summary>
        private const uint FrameInterval = 16;

        private GameApp gameApp;

        private uint timer;

        private byte[] frame;

        public Viewport()
        {
            this.DoubleBuffered = false;
            this.Events |= EventMask.ButtonPressMask | EventMask.ButtonReleaseMask | EventMask.PointerMotionMask;
            this.timer = GLib.Timeout.Add(FrameInterval, this.OnFrame);
        }

        /// <summary>
        /// Occurs when the game has been initialized.
        /// </summary>
        public event EventHandler<Game> Initialized;

        /// <summary>
        /// Gets or sets a value indicating whether the view is minimized; no frames are rendered then.
        /// </summary>
        public bool IsMinimized { get; set; }

        private bool OnFrame()
        {
            if (this.IsDrawable && !this.IsMinimized)
            {
                if (this.gameApp == null)
                {
                    this.gameApp = new GameApp(Math.Max(1, this.Allocation.Width), Math.Max(1, this.Allocation.Height));
                    this.gameApp.Initialized += (sender, game) => this.Initialized?.Invoke(this, game);
                    this.gameApp.Run();

                    // Only this widget writes the engine's mouse.
                    WaveServices.Input.IsEnabled = false;
                }

                this.frame = this.gameApp.RenderFrame();
                this.QueueDraw();
            }

            return true;
        }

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

        protected override bool OnExposeEvent(EventExpose evnt)
        {
            if (this.frame != null && this.frame.Length == this.gameApp.Width * this.gameApp.Height * 4)
            {
                // Each pixel is R, G, B and a fourth byte that this call skips.
                this.GdkWindow.DrawRgb32Image(this.Style.BlackGC, 0, 0, this.gameApp.Width, this.gameApp.Height, RgbDither.None, this.frame, this.gameApp.Width * 4);
            }

            return true;
        }

        protected override bool OnButtonPressEvent(EventButton evnt)
        {
            return this.SetMouse(evnt.Button == 1 ? ButtonState.Pressed : (ButtonState?)null, evnt.X, evnt.Y);
        }

        protected override bool OnButtonReleaseEvent(EventButton evnt)
        {
            return this.SetMouse(evnt.Button == 1 ? ButtonState.Release : (ButtonState?)null, evnt.X, evnt.Y);
        }

        protected override bool OnMotionNotifyEvent(EventMotion evnt)
        {
            return this.SetMouse(null, evnt.X, evnt.Y);
        }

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
