namespace WaveEngine.OpenGL
{
    using System;
    using System.Collections.Generic;
    using OpenTK.Graphics.OpenGL;
    using WaveEngine.Common;
    using WaveEngine.Common.Graphics;
    using Math = WaveEngine.Common.Math;

    /// <summary>
    /// Object wrapper to store the different render states in a single device.
    /// </summary>
    public class RenderState : IRenderState
    {
        private Graphics graphics;

        /// <summary>
        /// Converted GL descriptions are cached by the hash code of the engine description, so two
        /// descriptions with the same hash share one cache entry.
        /// </summary>
        private Dictionary<int, RasterizerStateDescriptionGL> rasterizerStateCache;

        private Dictionary<int, BlendStateDescriptionGL> blendStateCache;

        private Dictionary<int, DepthStencilStateDescriptionGL> depthStencilStateCache;

        private RasterizerStateGL nativeRasterizerState;

        private BlendStateGL nativeBlendState;

        private DepthStencilStateGL nativeDepthStencilState;

        internal RasterizerStateDescription rasterizerDescription;

        internal BlendStateDescription BlendDescription;

        internal DepthStencilStateDescription DepthStencilDescription;

        Viewport viewport;

        DepthRange depthRange;

        Viewport defaultViewport;

        DepthRange defaultDepthRange;

        Math.Rectangle scissorRectangle;

        private bool disposed;

        /// <summary>
        /// A value indicating whether the current render state was set to a render target
        /// </summary>
        private bool lastUsedRenderTarget;

        /// <summary>
        /// Gets or sets a value indicating whether the viewport of the device must to be updated.
        /// </summary>
        public bool InvalidatedViewport { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the scissor rectangle of the device must to be updated.
        /// </summary>
        public bool InvalidatedScissorRectangle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rasterizer desciption of the device must to be updated.
        /// </summary>
        public bool InvalidatedRasterizerDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the blend desciption of the device must to be updated.
        /// </summary>
        public bool InvalidatedBlendDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the depth stencil desciption of the device must to be updated.
        /// </summary>
        public bool InvalidatedDepthStencilDescription { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngine.OpenGL.RenderState"/> class.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        public RenderState(Graphics graphics)
        {
            this.rasterizerStateCache = new Dictionary<int, RasterizerStateDescriptionGL>();
            this.blendStateCache = new Dictionary<int, BlendStateDescriptionGL>();
            this.depthStencilStateCache = new Dictionary<int, DepthStencilStateDescriptionGL>();

            this.nativeRasterizerState = new RasterizerStateGL();
            this.nativeBlendState = new BlendStateGL();
            this.nativeDepthStencilState = new DepthStencilStateGL();

            this.graphics = graphics;
            // Default viewport and scissor are taken from the screen size when this object is
            // built and do not follow later changes to Width or Height.
            this.defaultViewport = new Viewport(0, 0, this.graphics.Width, this.graphics.Height);
            this.defaultDepthRange = DepthRange.Default;
            this.scissorRectangle = new Math.Rectangle(0, 0, graphics.Width, graphics.Height);
        }

        /// <summary>
        /// Apply a render state description to the device.
        /// </summary>
        /// <param name="description">Description that contains the render state desciption.</param>
        /// <param name="viewport">Viewport to apply.</param>
        /// <param name="depthRange">Depth range to apply.</param>
        public void Apply(RenderStateDescription description, ref Viewport viewport, ref DepthRange depthRange)
        {
            // Calculate Viewport
            this.SetViewport(viewport == Viewport.Empty ? this.defaultViewport : viewport);

            // Calculate depth range
            this.SetDepthRange(DepthRange.ComputeDepthRange(ref depthRange, ref description.DepthRange));

            // Scissor rectangle
            this.SetScissorRectangle(description.ScissorRectangle);

            // Check if currently is a renderTarget
            bool isRenderTargetActive = ((RenderTargetManager)this.graphics.RenderTargetManager).RenderTargetActive;

            // Rasterizer State
            if (this.InvalidatedRasterizerDescription || this.rasterizerDescription != description.RasterizerState || isRenderTargetActive != this.lastUsedRenderTarget)
            {
                this.InvalidatedRasterizerDescription = false;
                this.rasterizerDescription = description.RasterizerState;
                RasterizerStateDescriptionGL rasterizerState;

                var rasterizerStateHashCode = description.RasterizerState.GetHashCode();
                if (!this.rasterizerStateCache.TryGetValue(rasterizerStateHashCode, out rasterizerState))
                {
                    rasterizerState = new RasterizerStateDescriptionGL(ref description.RasterizerState);
                    this.rasterizerStateCache.Add(rasterizerStateHashCode, rasterizerState);
                }

                if (isRenderTargetActive)
                {
                    // With a render target active the winding is swapped, Cw for counter-clockwise
                    // front faces and Ccw otherwise, to match the render target's flipped
                    // orientation. This writes into a struct copy, so the cached entry keeps the
                    // normal winding.
                    rasterizerState.FrontFaceDirection = description.RasterizerState.FrontCounterClockwise ? FrontFaceDirection.Cw : FrontFaceDirection.Ccw;
                }

                // Recorded so that the next switch to or from a render target triggers the
                // rasterizer block again.
                this.lastUsedRenderTarget = isRenderTargetActive;
                this.nativeRasterizerState.Apply(ref rasterizerState);
            }

            // Blend State
            if (this.InvalidatedBlendDescription || this.BlendDescription != description.BlendState)
            {
                this.InvalidatedBlendDescription = false;
                this.BlendDescription = description.BlendState;
                BlendStateDescriptionGL blendState;

                var blendHashCode = description.BlendState.GetHashCode();
                if (!this.blendStateCache.TryGetValue(blendHashCode, out blendState))
                {
                    blendState = new BlendStateDescriptionGL(ref description.BlendState);
                    this.blendStateCache.Add(blendHashCode, blendState);
                }

                this.nativeBlendState.Apply(ref blendState);
            }

            // Depth Stencil State
            if (this.InvalidatedDepthStencilDescription || this.DepthStencilDescription != description.DepthStencilState)
            {
                this.InvalidatedDepthStencilDescription = false;
                this.DepthStencilDescription = description.DepthStencilState;
                DepthStencilStateDescriptionGL depthStencilState;

                var depthStencilHashCode = description.DepthStencilState.GetHashCode();
                if (!this.depthStencilStateCache.TryGetValue(depthStencilHashCode, out depthStencilState))
                {
                    depthStencilState = new DepthStencilStateDescriptionGL(ref description.DepthStencilState);
                    this.depthStencilStateCache.Add(depthStencilHashCode, depthStencilState);
                }

                this.nativeDepthStencilState.Apply(ref depthStencilState);
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets the scissor rectangle.
        /// </summary>
        /// <param name="rectangle">Rectangle to set.</param>
        private void SetScissorRectangle(Math.Rectangle rectangle)
        {
            if (this.InvalidatedScissorRectangle || this.scissorRectangle != rectangle)
            {
                this.InvalidatedScissorRectangle = false;
                this.scissorRectangle = rectangle;

                // An empty rectangle means no clipping, and the full default viewport is used as
                // the scissor box.
                if (rectangle == Math.Rectangle.Empty)
                {
                    GL.Scissor(
                        (int)this.defaultViewport.X,
                        (int)this.defaultViewport.Y,
                        (int)this.defaultViewport.Width,
                        (int)this.defaultViewport.Height);
                }
                else
                {
                    // GL counts scissor Y from the bottom edge, while the rectangle counts from
                    // the top. With screen height 720, Y 100 and height 200, GL gets 720 - 100 -
                    // 200 = 420.
                    GL.Scissor(
                        rectangle.X,
                        this.graphics.Height - rectangle.Y - rectangle.Height,
                        rectangle.Width,
                        rectangle.Height);
                }
            }
        }

        /// <summary>
        /// Sets the viewport.
        /// </summary>
        /// <param name="viewport">Viewport to set.</param>
        private void SetViewport(Viewport viewport)
        {
            if (this.InvalidatedViewport || this.viewport != viewport)
            {
                this.InvalidatedViewport = false;
                this.viewport = viewport;

                GL.Viewport((int)this.viewport.X, (int)this.viewport.Y, (int)this.viewport.Width, (int)this.viewport.Height);
            }
        }

        /// <summary>
        /// Sets the depth range.
        /// </summary>
        /// <param name="depthRange">Depth range to set.</param>
        private void SetDepthRange(DepthRange depthRange)
        {
            // Unlike the other states there is no invalidation flag, so only a changed value
            // reaches GL.
            if (this.depthRange != depthRange)
            {
                this.depthRange = depthRange;

                GL.DepthRange(this.depthRange.MinDepth, this.depthRange.MaxDepth);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the object and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">Value that indicates if the instance is disposing.</param>
        private void Dispose(bool disposing)
        {
            // Clears the caches only once and only when called for disposal, leaving the disposed
            // flag false otherwise.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.rasterizerStateCache.Clear();
                    this.blendStateCache.Clear();
                    this.depthStencilStateCache.Clear();

                    this.disposed = true;
                }
            }
        }
    }
}
