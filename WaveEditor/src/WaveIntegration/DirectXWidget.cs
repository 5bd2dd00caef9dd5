namespace WaveEditor.WaveIntegration
{
    using System;
    using Gdk;
    using Gtk;

    /// <summary>
    /// The widget that shows the engine in the editor: a widget with its own window that draws the
    /// frames its <see cref="GameApp"/> renders into a framebuffer of its own. The game starts with
    /// the widget; a size change resizes its framebuffer, and a timer on the GTK loop asks for a
    /// frame about sixty times a second while the widget is drawable and not minimized.
    /// </summary>
    public class DirectXWidget : DrawingArea
    {
        /// <summary>
        /// Milliseconds between two frames.
        /// </summary>
        private const uint FrameInterval = 16;

        /// <summary>
        /// The game shown.
        /// </summary>
        protected GameApp gameApp;

        /// <summary>
        /// Pixels of the frame per unit of the widget's size.
        /// </summary>
        protected float scaleFactor = 1;

        private uint timer;

        private byte[] frame;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectXWidget"/> class: starts its game at
        /// the smallest size until the widget gets its own.
        /// </summary>
        public DirectXWidget()
        {
            this.DoubleBuffered = false;
            this.gameApp = new GameApp(1, 1);
            this.gameApp.Run();

            // Only the widget writes the engine's input: the engine's own polling would replace
            // it each frame with the hidden window's state.
            WaveEngine.Framework.Services.WaveServices.Input.IsEnabled = false;
            this.timer = GLib.Timeout.Add(FrameInterval, this.OnFrame);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the widget's panel is minimized; no frames are
        /// rendered then.
        /// </summary>
        public bool IsMinimized { get; set; }

        /// <summary>
        /// Renders one frame and shows it.
        /// </summary>
        /// <returns>True, so the timer goes on.</returns>
        protected virtual bool OnFrame()
        {
            if (this.gameApp != null && this.IsDrawable && !this.IsMinimized)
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
            int width = Math.Max(1, (int)(allocation.Width * this.scaleFactor));
            int height = Math.Max(1, (int)(allocation.Height * this.scaleFactor));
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
    }
}
