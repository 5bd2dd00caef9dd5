using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.OpenGL
{
    /// <summary>
    /// Describes the complete state of the rendering pipeline.
    /// </summary>
    public class RenderState : IRenderState, IDisposable
    {
        /// <summary>
        /// The graphics context.
        /// </summary>
        private Graphics graphics;

        /// <summary>
        /// The rasterizer cache.
        /// </summary>
        private Dictionary<int, RasterizerStateDescriptionGL> rasterizerStateCache;

        /// <summary>
        /// The blend cache.
        /// </summary>
        private Dictionary<int, BlendStateDescriptionGL> blendStateCache;

        /// <summary>
        /// The depth stencil cache.
        /// </summary>
        private Dictionary<int, DepthStencilStateDescriptionGL> depthStencilStateCache;

        /// <summary>
        /// The current native rasterizer state.
        /// </summary>
        private RasterizerStateGL nativeRasterizerState;

        /// <summary>
        /// The current blend state.
        /// </summary>
        private BlendStateGL nativeBlendState;

        /// <summary>
        /// The current depth stencil state.
        /// </summary>
        private DepthStencilStateGL nativeDepthStencilState;

        /// <summary>
        /// The current rasterizer state description.
        /// </summary>
        internal RasterizerStateDescription rasterizerDescription;

        /// <summary>
        /// The current blend state description.
        /// </summary>
        internal BlendStateDescription BlendDescription;

        /// <summary>
        /// The current depth stencil state description.
        /// </summary>
        internal DepthStencilStateDescription DepthStencilDescription;

        /// <summary>
        /// The viewport.
        /// </summary>
        private Viewport viewport;

        /// <summary>
        /// The depth range.
        /// </summary>
        private DepthRange depthRange;

        /// <summary>
        /// The default viewport, the screen's current size. Used when the Empty viewport is
        /// selected.
        /// </summary>
        private Viewport defaultViewport => new Viewport(0, 0, this.graphics.Width, this.graphics.Height);

        /// <summary>
        /// The default depth range. Used when the Default depth range is selected.
        /// </summary>
        private DepthRange defaultDepthRange;

        /// <summary>
        /// Gets or sets a value indicating whether the viewport should be updated.
        /// </summary>
        /// <value><c>true</c> if [invalidated viewport]; otherwise, <c>false</c>.</value>
        public bool InvalidatedViewport { get; set; }

        /// <summary>
        /// The scissor rectangle.
        /// </summary>
        private Rectangle scissorRectangle;

        /// <summary>
        /// Gets or sets a value indicating whether the scissor state should be updated.
        /// </summary>
        /// <value><c>true</c> if [invalidated scissor rectangle]; otherwise, <c>false</c>.</value>
        public bool InvalidatedScissorRectangle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rasterizer state should be updated.
        /// </summary>
        /// <value><c>true</c> if [invalidated rasterizer description]; otherwise, <c>false</c>.</value>
        public bool InvalidatedRasterizerDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the blend state should be updated.
        /// </summary>
        /// <value><c>true</c> if [invalidated blend description]; otherwise, <c>false</c>.</value>
        public bool InvalidatedBlendDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the depth stencil state should be updated.
        /// </summary>
        /// <value><c>true</c> if [invalidated depth stencil description]; otherwise, <c>false</c>.</value>
        public bool InvalidatedDepthStencilDescription { get; set; }

        /// <summary>
        /// Flag to control the disposable singleton pattern
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Last time a rendertarget was used.
        /// </summary>
        private bool lastUsedRenderTarget;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderState" /> class.
        /// </summary>
        /// <param name="graphics">The graphics context.</param>
        public RenderState(Graphics graphics)
        {
            // The caches assume that different render states will have different hash codes - this is true because state objects 
            // are immutable and will have different properties for different states - changes going through Apply method
            this.rasterizerStateCache = new Dictionary<int, RasterizerStateDescriptionGL>();
            this.blendStateCache = new Dictionary<int, BlendStateDescriptionGL>();
            this.depthStencilStateCache = new Dictionary<int, DepthStencilStateDescriptionGL>();

            this.nativeRasterizerState = new RasterizerStateGL();
            this.nativeBlendState = new BlendStateGL();
            this.nativeDepthStencilState = new DepthStencilStateGL();

            this.graphics = graphics;

            this.defaultDepthRange = DepthRange.Default;
            this.scissorRectangle = new Rectangle(0, 0, graphics.Width, graphics.Height);
        }

        /// <summary>Applies the native render state configuration.</summary>
        /// <param name="description">The description.</param>
        /// <param name="viewport">The viewport.</param>
        /// <param name="depthRange">The depth range.</param>
        public void Apply(RenderStateDescription description, ref Viewport viewport, ref DepthRange depthRange)
        {
            this.SetViewport(viewport == Viewport.Empty ? this.defaultViewport : viewport);
            this.SetDepthRange(DepthRange.ComputeDepthRange(ref depthRange, ref description.DepthRange));
            this.SetScissorRectangle(description.ScissorRectangle);

            // Whether a render target is active is stored in lastUsedRenderTarget, and a change
            // forces the rasterizer state to be re-sent even when its description is the same.
            bool isRenderTargetActive = ((RenderTargetManager)this.graphics.RenderTargetManager).RenderTargetActive;

            if (this.InvalidatedRasterizerDescription || this.rasterizerDescription != description.RasterizerState || isRenderTargetActive != this.lastUsedRenderTarget)
            {
                this.InvalidatedRasterizerDescription = false;
                this.rasterizerDescription = description.RasterizerState;

                RasterizerStateDescriptionGL nativeRasterizerState;

                // The cache is keyed only by hash code, so two different descriptions with the
                // same hash would share one native state.
                int hash = description.RasterizerState.GetHashCode();
                if (!this.rasterizerStateCache.TryGetValue(hash, out nativeRasterizerState))
                {
                    // Build and cache the native form once per distinct hash, so a description is
                    // converted only the first time it is seen.
                    nativeRasterizerState = new RasterizerStateDescriptionGL(ref description.RasterizerState);
                    this.rasterizerStateCache.Add(hash, nativeRasterizerState);
                }

                // While a render target is active, the front face is the other winding: cameras
                // flip Y for render targets off DirectX, which turns the winding over. The struct
                // is a copy, so the cached entry is not changed.
                if (isRenderTargetActive)
                {
                    nativeRasterizerState.FrontFaceDirection = description.RasterizerState.FrontCounterClockwise ? FrontFaceDirection.Cw : FrontFaceDirection.Ccw;
                }

                this.lastUsedRenderTarget = isRenderTargetActive;

                this.nativeRasterizerState.Apply(ref nativeRasterizerState);
            }

            // Compared with the last description applied, so repeating the same blend state costs
            // no GL calls.
            if (this.InvalidatedBlendDescription || this.BlendDescription != description.BlendState)
            {
                this.InvalidatedBlendDescription = false;
                this.BlendDescription = description.BlendState;

                BlendStateDescriptionGL nativeBlendState;

                int hash = description.BlendState.GetHashCode();
                if (!this.blendStateCache.TryGetValue(hash, out nativeBlendState))
                {
                    nativeBlendState = new BlendStateDescriptionGL(ref description.BlendState);
                    this.blendStateCache.Add(hash, nativeBlendState);
                }

                this.nativeBlendState.Apply(ref nativeBlendState);
            }

            // Clear reads DepthStencilDescription to decide whether depth writes must be opened.
            if (this.InvalidatedDepthStencilDescription || this.DepthStencilDescription != description.DepthStencilState)
            {
                this.InvalidatedDepthStencilDescription = false;
                this.DepthStencilDescription = description.DepthStencilState;

                DepthStencilStateDescriptionGL nativeDepthState;

                int hash = description.DepthStencilState.GetHashCode();
                if (!this.depthStencilStateCache.TryGetValue(hash, out nativeDepthState))
                {
                    nativeDepthState = new DepthStencilStateDescriptionGL(ref description.DepthStencilState);
                    this.depthStencilStateCache.Add(hash, nativeDepthState);
                }

                this.nativeDepthStencilState.Apply(ref nativeDepthState);
            }
        }

        /// <summary>
        /// Sets the scissor rectangle.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        private void SetScissorRectangle(Rectangle rectangle)
        {
            if (this.InvalidatedScissorRectangle || this.scissorRectangle != rectangle)
            {
                this.InvalidatedScissorRectangle = false;
                this.scissorRectangle = rectangle;

                // An empty rectangle means no clipping in practice: the scissor covers the whole
                // default viewport.
                if (rectangle == Rectangle.Empty)
                {
                    GL.Scissor((int)this.defaultViewport.X, (int)this.defaultViewport.Y, (int)this.defaultViewport.Width, (int)this.defaultViewport.Height);
                }
                else
                {
                    // Scissor coords are relative to bottom left corner, so we need to convert
                    GL.Scissor(rectangle.X, this.graphics.Height - rectangle.Y - rectangle.Height, rectangle.Width, rectangle.Height);
                }
            }
        }

        /// <summary>
        /// Sets the viewport.
        /// </summary>
        /// <param name="viewport">The viewport.</param>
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
        /// <param name="depthRange">The depth range.</param>
        private void SetDepthRange(DepthRange depthRange)
        {
            // There is no invalidation flag, so InvalidateState does not force the depth range to
            // be re-sent.
            if (this.depthRange != depthRange)
            {
                this.depthRange = depthRange;

                GL.DepthRange(this.depthRange.MinDepth, this.depthRange.MaxDepth);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>Performs the actual liberation of resources.</summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        private void Dispose(bool disposing)
        {
            // Runs only once per instance, so the caches are not cleared a second time.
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
