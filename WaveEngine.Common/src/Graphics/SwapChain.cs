/*
 * An abstract swap chain that exposes its context, description and FrameBuffer, while resizing,
 * presenting and disposal are implemented by backends.
 */
using System;

namespace WaveEngine.Common.Graphics
{
    public abstract class SwapChain : IDisposable
    {
        /// <summary>
        /// Declared for subclasses to track disposal; nothing here sets it.
        /// </summary>
        protected bool disposed;

        /// <summary>
        /// The graphics context
        /// </summary>
        public GraphicsContext GraphicsContext;

        public abstract string Name { get; set; }

        public SwapChainDescription SwapChainDescription { get; protected set; }

        public FrameBuffer FrameBuffer { get; protected set; }

        public virtual bool VerticalSync { get; set; }

        public abstract void ResizeSwapChain(uint width, uint height);

        public abstract void Present();

        public abstract void Dispose();
    }
}
