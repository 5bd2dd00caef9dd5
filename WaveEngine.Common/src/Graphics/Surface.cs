using System;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Input.Keyboard;
using WaveEngine.Common.Input.Mouse;
using WaveEngine.Common.Input.Pointer;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Base for platform render surfaces. Dispose runs Destroy once, and Closing, GotFocus and
    /// LostFocus pass null as their event arguments, so handlers must not read them.
    /// </summary>
    public abstract class Surface : IDisposable
    {
        private bool disposed;

        /// <summary>
        /// The surface information
        /// </summary>
        public SurfaceInfo SurfaceInfo;

        /// <summary>
        /// Gets the width.
        /// </summary>
        public uint Width;

        /// <summary>
        /// Gets the height.
        /// </summary>
        public uint Height;

        /// <summary>
        /// Occurs when [screen size changed].
        /// </summary>
        public event EventHandler<SizeEventArgs> OnScreenSizeChanged;

        /// <summary>
        /// Occurs when [closing].
        /// </summary>
        public event EventHandler Closing;

        /// <summary>
        /// Occurs when [got focus].
        /// </summary>
        public event EventHandler GotFocus;

        /// <summary>
        /// Occurs when [lost focus].
        /// </summary>
        public event EventHandler LostFocus;

        /// <summary>
        /// Initializes a new instance of the <see cref="Surface"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public Surface(uint width, uint height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Gets the keyboard dispatcher.
        /// </summary>
        public abstract KeyboardDispatcher KeyboardDispatcher { get; }

        /// <summary>
        /// Gets the mouse dispatcher.
        /// </summary>
        public abstract MouseDispatcher MouseDispatcher { get; }

        /// <summary>
        /// Gets the touch dispatcher.
        /// </summary>
        public abstract PointerDispatcher TouchDispatcher { get; }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // disposed is set only after Destroy returns, so if Destroy throws, a later Dispose
            // runs it again.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.Destroy();
                    this.disposed = true;
                }
            }
        }

        protected virtual void Destroy()
        {
            // Handles is an array, so zeroing entries here also shows in every SurfaceInfo copy
            // sharing it, such as one inside a SwapChainDescription. The null check runs on every
            // pass.
            for (int i = 0; this.SurfaceInfo.Handles != null && i < this.SurfaceInfo.Handles.Length; i++)
            {
                this.SurfaceInfo.Handles[i] = IntPtr.Zero;
            }
        }

        protected void OnClosing()
        {
            this.Closing?.Invoke(this, null);
        }

        protected void OnGotFocus()
        {
            this.GotFocus?.Invoke(this, null);
        }

        protected void OnLostFocus()
        {
            this.LostFocus?.Invoke(this, null);
        }

        /// <summary>
        /// Reads Width and Height at call time, so update them before raising the event.
        /// </summary>
        protected void OnSizeChanged()
        {
            this.OnScreenSizeChanged?.Invoke(this, new SizeEventArgs(this.Width, this.Height));
        }
    }
}
