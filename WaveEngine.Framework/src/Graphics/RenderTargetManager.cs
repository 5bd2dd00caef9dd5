using System;
using System.Collections.Generic;

namespace WaveEngine.Framework.Graphics
{
    using Common.Graphics;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// RenderTarget manager is a object that can be used to create and destroy RenderTarget objects. 
    /// </summary>
    public sealed class RenderTargetManager
    {
        private IRenderTargetManager manager;

        /// <summary>
        /// The pools are keyed by the hash of width, height and format, not by the values
        /// themselves.
        /// </summary>
        private Dictionary<int, RenderTargetPool> pools;
        /// <summary>
        /// A reusable scratch list that collects empty pools, because a dictionary cannot be
        /// changed while it is being enumerated.
        /// </summary>
        private List<int> poolsToRemove;

        private RenderTarget screenRenderTarget;

        /// <summary>
        /// Gets the default <see cref="DepthTexture" />
        /// </summary>
        public DepthTexture DefaultDepthTexture
        {
            get { return this.manager.DefaultDepthTexture; }
        }

        /// <summary>
        /// Gets a value of <value>true</value> if Depth as textures are supported.
        /// </summary>
        public bool IsDepthAsTextureSupported
        {
            get { return this.manager.IsDepthAsTextureSupported; }
        }

        /// <summary>
        /// Gets a value of <value>true</value> if MRTS are supported.
        /// </summary>
        public bool IsMRTsupported
        {
            get { return this.manager.IsMRTsupported; }
        }

        /// <summary>
        /// Gets a value of <value>true</value> if it there is RenderTarget active.
        /// </summary>
        public bool RenderTargetActive
        {
            get { return this.manager.RenderTargetActive; }
        }

        /// <summary>
        /// Gets or sets the screen render target (used to performs post processing operations).
        /// </summary>
        internal RenderTarget ScreenRenderTarget
        {
            get
            {
                return this.screenRenderTarget;
            }
            set
            {
                this.screenRenderTarget = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the RenderTargetManager class.
        /// </summary>
        /// <param name="manager">The <see cref="IRenderTargetManager" /> low-level manager</param>
        internal RenderTargetManager(IRenderTargetManager manager)
        {
            this.manager = manager;

            this.pools = new Dictionary<int, RenderTargetPool>();
            this.poolsToRemove = new List<int>();
            this.screenRenderTarget = null;
        }

        /// <summary>
        /// Checks if a format is supported
        /// </summary>
        /// <param name="pixelFormat">PixelFormat to be checked</param>
        /// <returns>true if the pixel format is supported</returns>
        public bool PixelFormatSupported(PixelFormat pixelFormat)
        {
            return this.manager.PixelFormatSupported(pixelFormat);
        }

        /// <summary>
        /// Create a <see cref="RenderTarget" />
        /// </summary>
        /// <param name="width">Width of render target</param>
        /// <param name="height">Height of render target</param>
        /// <param name="pixelFormat">Render target pixel format</param>
        /// <returns>A <see cref="RenderTarget" /> object</returns>
        public RenderTarget CreateRenderTarget(int width, int height, PixelFormat pixelFormat = PixelFormat.R8G8B8A8)
        {
            RenderTarget renderTarget = this.manager.CreateRenderTarget(width, height, pixelFormat);
            // The format is set explicitly, because ReleaseTemporalRenderTarget rebuilds the pool
            // key from it.
            renderTarget.Format = pixelFormat;

            Platform platform = WaveServices.Platform;

            // A target that matches the screen size shares the default depth texture; any other
            // size gets its own depth texture.
            if (platform.ScreenWidth == width &&
                platform.ScreenHeight == height)
            {
                renderTarget.DepthTexture = this.DefaultDepthTexture;
            }
            else
            {
                renderTarget.DepthTexture = this.CreateDepthTexture(width, height);
            }

            return renderTarget;
        }

        /// <summary>
        /// Creates a <see cref="DepthTexture"/>
        /// </summary>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <returns>A new <see cref="DepthTexture"/> object</returns>
        public DepthTexture CreateDepthTexture(int width, int height)
        {
            return this.manager.CreateDepthTexture(width, height);
        }

        /// <summary>
        /// Sets the RenderTarget.
        /// </summary>
        /// <param name="depthTexture">Depth texture</param>
        /// <param name="renderTargets">RenderTarget</param>
        public void SetRenderTargetAndDepth(DepthTexture depthTexture, params RenderTarget[] renderTargets)
        {
            // Passing null, or a single null element, means the screen target, which is itself
            // null if no screen target is set.
            if (renderTargets == null ||
                renderTargets.Length == 1 && renderTargets[0] == null)
            {
                this.manager.SetRenderTarget(depthTexture, this.screenRenderTarget);
            }
            else
            {
                this.manager.SetRenderTarget(depthTexture, renderTargets);
            }
        }

        /// <summary>
        /// Sets the RenderTarget.
        /// </summary>
        /// <param name="renderTargets">RenderTarget</param>
        public void SetRenderTarget(params RenderTarget[] renderTargets)
        {
            if (renderTargets == null ||
                renderTargets.Length == 1 && renderTargets[0] == null)
            {
                if (this.screenRenderTarget != null)
                {
                    this.manager.SetRenderTarget(this.screenRenderTarget.DepthTexture, this.screenRenderTarget);
                }
                else
                {
                    // With no screen target, null selects the back buffer with the default depth.
                    this.manager.SetRenderTarget(this.DefaultDepthTexture, null);
                }
            }
            else
            {
                // Every bound target uses the depth texture of the first target.
                this.manager.SetRenderTarget(renderTargets[0].DepthTexture, renderTargets);
            }
        }

        /// <summary>
        /// Deletes a RenderTarget
        /// </summary>
        /// <param name="renderTarget">RenderTarget to delete</param>
        public void DestroyRenderTarget(RenderTarget renderTarget)
        {
            this.manager.DestroyRenderTarget(renderTarget);
        }

        /// <summary>
        /// Deletes a <see cref="DepthTexture"/>
        /// </summary>
        /// <param name="depthTexture">Depth texture to delete.</param>
        public void DestroyDepthTexture(DepthTexture depthTexture)
        {
            this.manager.DestroyDepthTexture(depthTexture);
        }

        /// <summary>
        /// Gets the content of a RenderTarget.
        /// </summary>
        /// <param name="renderTarget">RenderTarget</param>
        /// <returns> An array of <see cref="Color" /> with the content of the render target</returns>
        public Color[] GetData(RenderTarget renderTarget)
        {
            return this.manager.GetData(renderTarget);
        }

        /// <summary>
        /// Gets a RenderTarget from tempolars RenderTargets pool.
        /// </summary>
        /// <param name="width">Render target width</param>
        /// <param name="height">Render target height</param>
        /// <param name="pixelFormat">Render target pixel format</param>
        /// <returns>A RenderTarget from temporal RenderTargets pool.</returns>
        public RenderTarget GetTemporalRenderTarget(int width, int height, PixelFormat pixelFormat = PixelFormat.R8G8B8A8)
        {
            RenderTargetPool pool = this.GetRenderTargetPool(width, height, pixelFormat);
            return pool.GetFreeRenderTarget();
        }

        /// <summary>
        /// Releases a RenderTarget from temporal RenderTargets pool.
        /// </summary>
        /// <param name="temporalRenderTarget">Render target to release.</param>
        public void ReleaseTemporalRenderTarget(RenderTarget temporalRenderTarget)
        {
            // In case of null we will not generate any exception, so that the processing chain can use it as it is
            if (temporalRenderTarget == null)
            {
                return;
            }

            // The key is rebuilt from the target's own properties, so the target must have the
            // same width, height and format it had when it was taken from its pool.
            int poolID = this.GetPoolID(temporalRenderTarget.Width, temporalRenderTarget.Height, temporalRenderTarget.Format);

            RenderTargetPool pool;
            if (!this.pools.TryGetValue(poolID, out pool))
            {
                throw new ArgumentException("temporalRenderTarget is not a temporal render target");
            }

            pool.ReleaseRenderTarget(temporalRenderTarget);
        }

        /// <summary>
        /// Expected once per frame: it ages each pool and drops pools that have no render targets
        /// left.
        /// </summary>
        internal void CheckPools()
        {
            foreach (var keyValue in this.pools)
            {
                RenderTargetPool pool = keyValue.Value;
                pool.Check();

                if (pool.Count == 0)
                {
                    this.poolsToRemove.Add(keyValue.Key);
                }
            }

            foreach (int keyToRemove in this.poolsToRemove)
            {
                // Only the dictionary entry is removed; an empty pool holds no targets, so nothing
                // needs destroying.
                this.pools.Remove(keyToRemove);
            }

            this.poolsToRemove.Clear();
        }

        /// <summary>
        /// Gets the render target pool.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="pixelFormat">The pixel format.</param>
        /// <returns>The render target pool</returns>
        private RenderTargetPool GetRenderTargetPool(int width, int height, PixelFormat pixelFormat)
        {
            int PoolID = this.GetPoolID(width, height, pixelFormat);

            RenderTargetPool pool;
            if (!this.pools.TryGetValue(PoolID, out pool))
            {
                pool = new RenderTargetPool(this, width, height, pixelFormat);
                this.pools[PoolID] = pool;
            }

            return pool;
        }

        /// <summary>
        /// Gets the pool unique identifier.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="pixelFormat">The pixel format.</param>
        /// <returns>The pool unique identifier.</returns>
        private int GetPoolID(int width, int height, PixelFormat pixelFormat)
        {
            int hash = 17;
            
            unchecked
            {
                // The unchecked block lets the hash wrap around on overflow; different sizes can
                // still share a key if their hashes collide.
                hash = (hash * 29) + width.GetHashCode();
                hash = (hash * 29) + height.GetHashCode();
                hash = (hash * 29) + pixelFormat.GetHashCode();
            }

            return hash;
        }
    }
}
