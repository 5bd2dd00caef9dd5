using System;
using System.Collections.Generic;

namespace WaveEngine.Framework.Graphics
{
    using Common.Graphics;

    /// <summary>
    /// RenderTarget pool is an object for sharing RenderTargets in the rendering process.
    /// </summary>
    internal class RenderTargetPool : IDisposable
    {       
        /// <summary>
        /// A freed target is destroyed once it has gone unused for more than two Check calls.
        /// </summary>
        private const int ExpirationFrames = 2;

        private long frameID;

        private RenderTargetManager renderTargetManager;

        private int width;
        private int height;
        private PixelFormat pixelFormat;

        /// <summary>
        /// Each free target is stored with the frame on which it was released; the most recently
        /// released target sits first.
        /// </summary>
        private List<Tuple<long, RenderTarget>> freeRenderTargets;
        private List<RenderTarget> usedRenderTargets;
        private List<RenderTarget> createdRenderTargets;

        /// <summary>
        /// Gets the number of render targets in this pool.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return this.createdRenderTargets.Count;
            }
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        public int Width
        {
            get
            {
                return this.width;
            }
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        public int Height
        {
            get
            {
                return this.height;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderTargetPool"/> class.
        /// </summary>
        /// <param name="renderTargetManager">The render target manager.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="pixelFormat">The pixel format.</param>
        public RenderTargetPool(RenderTargetManager renderTargetManager, int width, int height, PixelFormat pixelFormat)
        {
            this.renderTargetManager = renderTargetManager;
            this.width = width;
            this.height = height;
            this.pixelFormat = pixelFormat;
            this.frameID = 0;

            this.freeRenderTargets = new List<Tuple<long, RenderTarget>>();
            this.usedRenderTargets = new List<RenderTarget>();
            this.createdRenderTargets = new List<RenderTarget>();
        }

        /// <summary>
        /// Gets a free RenderTarget, from the pool
        /// </summary>
        /// <returns>A free RenderTarget available</returns>
        public RenderTarget GetFreeRenderTarget()
        {
            RenderTarget renderTarget = null;
            if (this.freeRenderTargets.Count == 0)
            {
                // When no free target is available, a new one is created and recorded in
                // createdRenderTargets; the pool is never capped in size.
                renderTarget = this.renderTargetManager.CreateRenderTarget(this.width, this.height, this.pixelFormat);
                renderTarget.Format = this.pixelFormat;

                this.createdRenderTargets.Add(renderTarget);
            }
            else
            {
                var renderTargetData = this.freeRenderTargets[0];

                renderTarget = renderTargetData.Item2;

                this.freeRenderTargets.RemoveAt(0);
            }

            this.usedRenderTargets.Add(renderTarget);

            return renderTarget;
        }

        /// <summary>
        /// Returns the RenderTarget to the pool
        /// </summary>
        /// <param name="renderTarget">RenderTarget to return</param>
        public void ReleaseRenderTarget(RenderTarget renderTarget)
        {
            if (!this.createdRenderTargets.Contains(renderTarget))
            {
                throw new InvalidOperationException("renderTarget is not a temporal render target");
            }

            int renderTargetIndex = this.usedRenderTargets.IndexOf(renderTarget);

            if (renderTargetIndex < 0)
            {
                throw new InvalidOperationException("renderTarget is not an used temporal render target");
            }
            else
            {
                this.usedRenderTargets.RemoveAt(renderTargetIndex);
                // Inserting at index 0 makes the next request reuse the freshest target, which
                // leaves older entries at the end where they can expire.
                this.freeRenderTargets.Insert(0, new Tuple<long, RenderTarget>(this.frameID, renderTarget));
            }
        }

        /// <summary>
        /// Checks to remove unnecessary RenderTargets.
        /// </summary>
        public void Check()
        {
            // The loop runs backwards, so RemoveAt does not shift the entries still waiting to be
            // visited.
            for (int i = this.freeRenderTargets.Count - 1; i >= 0; --i)
            {
                var data = this.freeRenderTargets[i];

                // A target released on frame 5 is destroyed by the Check call made when frameID is
                // 8.
                if (this.frameID > data.Item1 + ExpirationFrames)
                {
                    var renderTarget = data.Item2;

                    this.freeRenderTargets.RemoveAt(i);

                    this.createdRenderTargets.Remove(renderTarget);
                    this.renderTargetManager.DestroyRenderTarget(renderTarget);
                }
            }

            this.frameID++;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            foreach (RenderTarget renderTarget in this.createdRenderTargets)
            {
                this.renderTargetManager.DestroyRenderTarget(renderTarget);
            }

            this.usedRenderTargets.Clear();
            this.freeRenderTargets.Clear();
            this.createdRenderTargets.Clear();
        }
    }
}
