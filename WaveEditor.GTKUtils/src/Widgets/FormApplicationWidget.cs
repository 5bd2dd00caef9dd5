namespace WaveEditor.GTKUtils.Widgets
{
    using System;
    using Gdk;
    using Gtk;
    using WaveEngine.Adapter;
    using WaveEngine.Common.Input;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Shows a game hosted by the adapter's <see cref="FormApplication"/>: the application renders
    /// each frame into a framebuffer of its own and the widget draws the bytes. The application is
    /// created on the first timer tick at the widget's size, after the window has subscribed to its
    /// events; a timer on the GTK loop asks for a frame about sixty times a second while the widget
    /// is drawable and not minimized. The mouse over the widget is the engine's mouse.
    /// </summary>
    public abstract class FormApplicationWidget : DrawingArea
    {
        /// <summary>
        /// Milliseconds between two frames.
        /// </summary>
        private const uint FrameInterval = 16;

        private FormApplication application;

        private uint timer;

        private byte[] frame;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormApplicationWidget"/> class.
        /// </summary>
        protected FormApplicationWidget()
        {
            this.DoubleBuffered = false;
            this.Events |= EventMask.ButtonPressMask | EventMask.ButtonReleaseMask | EventMask.PointerMotionMask;
            this.timer = GLib.Timeout.Add(FrameInterval, this.OnFrame);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view is minimized; no frames are rendered then.
        /// </summary>
        public bool IsMinimized { get; set; }

        /// <summary>
        /// Creates the hosted application.
        /// </summary>
        /// <param name="width">The width of its framebuffer.</param>
        /// <param name="height">The height of its framebuffer.</param>
        /// <returns>The application, not yet run.</returns>
        protected abstract FormApplication CreateApplication(int width, int height);

        /// <inheritdoc />
        protected override void OnSizeAllocated(Gdk.Rectangle allocation)
        {
            base.OnSizeAllocated(allocation);
            int width = Math.Max(1, allocation.Width);
            int height = Math.Max(1, allocation.Height);
            if (this.application != null && (width != this.application.Width || height != this.application.Height))
            {
                this.application.ResizeScreen(width, height);
                this.frame = null;
            }
        }

        /// <inheritdoc />
        protected override bool OnExposeEvent(EventExpose evnt)
        {
            if (this.frame != null && this.frame.Length == this.application.Width * this.application.Height * 4)
            {
                // Each pixel is R, G, B and a fourth byte that this call skips.
                this.GdkWindow.DrawRgb32Image(this.Style.BlackGC, 0, 0, this.application.Width, this.application.Height, RgbDither.None, this.frame, this.application.Width * 4);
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

            if (this.application != null)
            {
                this.application.Dispose();
                this.application = null;
            }

            base.OnDestroyed();
        }

        private bool OnFrame()
        {
            if (this.IsDrawable && !this.IsMinimized)
            {
                if (this.application == null)
                {
                    this.application = this.CreateApplication(Math.Max(1, this.Allocation.Width), Math.Max(1, this.Allocation.Height));
                    this.application.Run();

                    // Only this widget writes the engine's mouse.
                    WaveServices.Input.IsEnabled = false;
                }

                this.frame = this.application.RenderFrame();
                this.QueueDraw();
            }

            return true;
        }

        private bool SetMouse(ButtonState? leftButton, double x, double y)
        {
            if (this.application != null)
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
