using System;
using System.Diagnostics;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common;

namespace WaveEngine.Adapter
{
    /// <summary>
    /// Base application for a game shown inside another program's window (a GTK# widget of the
    /// editor, the asset viewer or the material editor). It owns the GL context, in a window that
    /// is never shown, and draws into a framebuffer of its own; the host starts it with
    /// <see cref="Run"/>, asks for a frame with <see cref="RenderFrame"/> on its own loop and shows
    /// the RGBA bytes it gets back.
    /// </summary>
    public abstract class FormApplication : IApplication
    {
        private GameWindow window;

        private uint framebuffer;

        private uint colorBuffer;

        private uint depthBuffer;

        private byte[] pixels;

        private byte[] frame;

        private Stopwatch clock;

        private TimeSpan lastFrameTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormApplication"/> class.
        /// </summary>
        /// <param name="width">The width of the view.</param>
        /// <param name="height">The height of the view.</param>
        protected FormApplication(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Gets or sets the adapter; <see cref="Run"/> sets it before calling Initialize.
        /// </summary>
        public IAdapter Adapter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the view is full screen. A hosted view follows
        /// its host's size, so the value is only kept.
        /// </summary>
        public bool FullScreen { get; set; }

        /// <summary>
        /// Gets the width of the view.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Gets the height of the view.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Gets the frame rate of the frames rendered so far.
        /// </summary>
        public double FrameRate { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this application is the editor.
        /// </summary>
        public virtual bool IsEditor
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the execution mode of this application.
        /// </summary>
        public virtual ExecutionMode ExecutionMode
        {
            get { return ExecutionMode.Game; }
        }

        /// <summary>
        /// Creates the GL context and the framebuffer at the current size, then the adapter over
        /// them, and initializes the application. Returns at once: the host drives the frames.
        /// </summary>
        public void Run()
        {
            this.window = new GameWindow(this.Width, this.Height, new GraphicsMode(ColorFormat.Empty, 24, 8));
            this.window.MakeCurrent();

            GL.GenFramebuffers(1, out this.framebuffer);
            GL.GenRenderbuffers(1, out this.colorBuffer);
            GL.GenRenderbuffers(1, out this.depthBuffer);
            this.AllocateFramebuffer();

            this.Adapter = new Adapter(this.Width, this.Height, this.window, this.framebuffer);
            this.clock = Stopwatch.StartNew();
            this.Initialize();
        }

        /// <summary>
        /// Updates and draws one frame into the framebuffer and reads it back.
        /// </summary>
        /// <returns>
        /// The frame as Width x Height pixels of R, G, B, A bytes, top row first. The same array is
        /// filled again by the next frame of the same size.
        /// </returns>
        public byte[] RenderFrame()
        {
            this.Render();
            return this.frame;
        }

        /// <summary>
        /// Exits the game; the view itself ends with its host.
        /// </summary>
        public void Exit()
        {
        }

        /// <summary>
        /// Called when the host is activated.
        /// </summary>
        public virtual void OnActivated()
        {
        }

        /// <summary>
        /// Called when the host is deactivated.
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
        /// Gives the framebuffer the new size and tells the adapter.
        /// </summary>
        public void ResizeScreen(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.window.MakeCurrent();
            this.AllocateFramebuffer();
            ((Adapter)this.Adapter).SizeChanged(width, height);
        }

        /// <summary>
        /// Releases the framebuffer, the adapter and the GL context.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.window != null)
            {
                this.window.MakeCurrent();
                GL.DeleteFramebuffers(1, ref this.framebuffer);
                GL.DeleteRenderbuffers(1, ref this.colorBuffer);
                GL.DeleteRenderbuffers(1, ref this.depthBuffer);
                ((IDisposable)this.Adapter).Dispose();
                this.window.Dispose();
                this.window = null;
            }
        }

        /// <summary>
        /// Runs one update and one draw with the time since the previous frame, in the
        /// application's framebuffer, and reads the pixels back.
        /// </summary>
        protected virtual void Render()
        {
            this.window.MakeCurrent();
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, this.framebuffer);

            TimeSpan now = this.clock.Elapsed;
            TimeSpan elapsed = now - this.lastFrameTime;
            this.lastFrameTime = now;
            if (elapsed > TimeSpan.Zero)
            {
                this.FrameRate = 1 / elapsed.TotalSeconds;
            }

            this.Update(elapsed);
            this.Draw(elapsed);

            // The engine may leave another framebuffer bound (render targets, read-backs).
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, this.framebuffer);
            GL.ReadPixels(0, 0, this.Width, this.Height, PixelFormat.Rgba, PixelType.UnsignedByte, this.pixels);

            // GL rows start at the bottom.
            int stride = this.Width * 4;
            for (int y = 0; y < this.Height; y++)
            {
                Buffer.BlockCopy(this.pixels, (this.Height - 1 - y) * stride, this.frame, y * stride, stride);
            }
        }

        private void AllocateFramebuffer()
        {
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, this.colorBuffer);
            GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.Rgba8, this.Width, this.Height);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, this.depthBuffer);
            GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.Depth24Stencil8, this.Width, this.Height);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, this.framebuffer);
            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, RenderbufferTarget.Renderbuffer, this.colorBuffer);
            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthStencilAttachment, RenderbufferTarget.Renderbuffer, this.depthBuffer);

            this.pixels = new byte[this.Width * this.Height * 4];
            this.frame = new byte[this.Width * this.Height * 4];
        }
    }
}
