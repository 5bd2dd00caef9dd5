using System;
using System.Collections.Generic;
using SharpDX.Mathematics.Interop;
using DX11 = SharpDX.Direct3D11;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;

namespace WaveEngine.DirectX
{
    /// <summary>
    /// Render State Class.
    /// </summary>
    /// <seealso cref="WaveEngine.Common.Graphics.IRenderState" />
    /// <seealso cref="System.IDisposable" />
    public class RenderState : IRenderState, IDisposable
    {
        private WaveEngine.Adapter.Adapter adapter;
        private DX11.DeviceContext d3dContext;
        private DX11.Device device;

        private Dictionary<int, DX11.RasterizerState> rasterizerStateCache;
        private Dictionary<int, DX11.BlendState> blendStateCache;
        private Dictionary<int, DX11.DepthStencilState> depthStencilStateCache;

        // Current State
        private RasterizerStateDescription rasterizerDescription;
        private BlendStateDescription BlendDescription;
        private DepthStencilStateDescription DepthStencilDescription;

        private DepthRange depthRange;
        private Viewport viewport;

        private Viewport defaultViewport;
        private DepthRange defaultDepthRange;
        
        private Rectangle scissorRectangle;

        private bool disposed;

        /// <summary>
        /// Gets or sets a value indicating whether [invalidated viewport].
        /// </summary>
        /// <value>
        /// <c>true</c> if [invalidated viewport]; otherwise, <c>false</c>.
        /// </value>
        public bool InvalidatedViewport
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [invalidated scissor rectangle].
        /// </summary>
        /// <value>
        /// <c>true</c> if [invalidated scissor rectangle]; otherwise, <c>false</c>.
        /// </value>
        public bool InvalidatedScissorRectangle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [invalidated rasterizer description].
        /// </summary>
        /// <value>
        /// <c>true</c> if [invalidated rasterizer description]; otherwise, <c>false</c>.
        /// </value>
        public bool InvalidatedRasterizerDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [invalidated blend description].
        /// </summary>
        /// <value>
        /// <c>true</c> if [invalidated blend description]; otherwise, <c>false</c>.
        /// </value>
        public bool InvalidatedBlendDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [invalidated depth stencil description].
        /// </summary>
        /// <value>
        /// <c>true</c> if [invalidated depth stencil description]; otherwise, <c>false</c>.
        /// </value>
        public bool InvalidatedDepthStencilDescription
        {
            get;
            set;
        }

        #region Public methods
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderState"/> class.
        /// </summary>
        /// <param name="adapter">The adapter object.</param>
        public RenderState(Adapter.Adapter adapter)
        {
            this.adapter = adapter;
            this.d3dContext = adapter.GraphicsDevice.ContextDirect3D;
            this.device = adapter.GraphicsDevice.DeviceDirect3D;

            this.RefreshDefaultViewport();
            this.SetViewport(this.defaultViewport, this.defaultDepthRange);
            this.SetScissorRectangle(new Rectangle((int)this.viewport.X, (int)this.viewport.Y, (int)this.viewport.Width + (int)this.viewport.X, (int)this.viewport.Height + (int)this.viewport.Y));

            this.rasterizerStateCache = new Dictionary<int, SharpDX.Direct3D11.RasterizerState>();
            this.blendStateCache = new Dictionary<int, SharpDX.Direct3D11.BlendState>();
            this.depthStencilStateCache = new Dictionary<int, SharpDX.Direct3D11.DepthStencilState>();
            this.adapter.OnScreenSizeChanged += OnScreenSizeChanged;
        }

        /// <summary>
        /// Applies the specified description.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="viewport">The viewport.</param>
        /// <param name="depthRange">The depth range.</param>
        public void Apply(RenderStateDescription description, ref Viewport viewport, ref DepthRange depthRange)
        {
            this.SetViewport(viewport == Viewport.Empty ? this.defaultViewport : viewport, DepthRange.ComputeDepthRange(ref depthRange, ref description.DepthRange));
            this.SetScissorRectangle(description.ScissorRectangle);

            if (this.InvalidatedRasterizerDescription || this.rasterizerDescription != description.RasterizerState)
            {
                this.InvalidatedRasterizerDescription = false;
                this.rasterizerDescription = description.RasterizerState;
                DX11.RasterizerState rs;
                int hashDesc = description.RasterizerState.GetHashCode();

                if (!this.rasterizerStateCache.TryGetValue(hashDesc, out rs))
                {
                    rs = this.CreateRasterizerState(description.RasterizerState);
                    this.rasterizerStateCache.Add(hashDesc, rs);
                }

                this.d3dContext.Rasterizer.State = rs;
            }

            if (this.InvalidatedBlendDescription || this.BlendDescription != description.BlendState)
            {
                this.InvalidatedBlendDescription = false;
                this.BlendDescription = description.BlendState;

                DX11.BlendState bs;
                int hashDesc = description.BlendState.GetHashCode();

                if (!this.blendStateCache.TryGetValue(hashDesc, out bs))
                {
                    bs = this.CreateBlendState(description.BlendState);
                    this.blendStateCache.Add(hashDesc, bs);
                }

                this.d3dContext.OutputMerger.BlendState = bs;
            }

            if (this.InvalidatedDepthStencilDescription || this.DepthStencilDescription != description.DepthStencilState)
            {
                this.InvalidatedDepthStencilDescription = false;
                this.DepthStencilDescription = description.DepthStencilState;

                DX11.DepthStencilState dss;
                int hashDesc = description.DepthStencilState.GetHashCode();

                if (!this.depthStencilStateCache.TryGetValue(hashDesc, out dss))
                {
                    dss = this.CreateDepthStencilState(description.DepthStencilState);
                    this.depthStencilStateCache.Add(hashDesc, dss);
                }

                this.d3dContext.OutputMerger.DepthStencilState = dss;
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
                if (rectangle == Rectangle.Empty)
                {
                    this.d3dContext.Rasterizer.SetScissorRectangle((int)this.viewport.X, (int)this.viewport.Y, (int)this.viewport.Width + (int)this.viewport.X, (int)this.viewport.Height + (int)this.viewport.Y);
                }
                else
                {
                    this.d3dContext.Rasterizer.SetScissorRectangle(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
                }
            }
        }

        /// <summary>
        /// Sets the viewport.
        /// </summary>
        /// <param name="viewport">The viewport.</param>
        /// <param name="depthRange">The depth range.</param>
        private void SetViewport(Viewport viewport, DepthRange depthRange)
        {
            if (this.InvalidatedViewport || this.viewport != viewport || this.depthRange != depthRange)
            {
                this.InvalidatedViewport = false;
                this.viewport = viewport;
                this.depthRange = depthRange;

                this.d3dContext.Rasterizer.SetViewport(viewport.X, viewport.Y, viewport.Width, viewport.Height, this.depthRange.MinDepth, this.depthRange.MaxDepth);
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Creates the state of the BLEND.
        /// </summary>
        /// <param name="description">The description.</param>
        private unsafe DX11.BlendState CreateBlendState(BlendStateDescription description)
        {
            DX11.BlendStateDescription bsd = new DX11.BlendStateDescription();

            bsd.AlphaToCoverageEnable = description.AlphaToCoverageEnable;
            bsd.IndependentBlendEnable = description.IndependentBlendEnable;

            BlendStateRenderTargetDescription* brt = &description.RenderTarget0;
            for (int blendIndex = 0; blendIndex < 8; blendIndex++)
            {
                bsd.RenderTarget[blendIndex].IsBlendEnabled = brt[blendIndex].BlendEnable;

                bsd.RenderTarget[blendIndex].SourceBlend = brt[blendIndex].SourceBlendColor;
                bsd.RenderTarget[blendIndex].DestinationBlend = brt[blendIndex].DestinationBlendColor;
                bsd.RenderTarget[blendIndex].BlendOperation = brt[blendIndex].BlendOperationColor;
                bsd.RenderTarget[blendIndex].SourceAlphaBlend = brt[blendIndex].SourceBlendAlpha;
                bsd.RenderTarget[blendIndex].DestinationAlphaBlend = brt[blendIndex].DestinationBlendAlpha;
                bsd.RenderTarget[blendIndex].AlphaBlendOperation = brt[blendIndex].BlendOperationAlpha;
                bsd.RenderTarget[blendIndex].RenderTargetWriteMask = (DX11.ColorWriteMaskFlags)((byte)brt[blendIndex].ColorWriteChannels);
            }

            return new DX11.BlendState(this.device, bsd);
        }

        /// <summary>
        /// Creates the state of the rasterizer.
        /// </summary>
        /// <param name="description">The description.</param>
        private DX11.RasterizerState CreateRasterizerState(RasterizerStateDescription description)
        {
            DX11.RasterizerStateDescription rsd = new DX11.RasterizerStateDescription();
            rsd.CullMode = (DX11.CullMode)description.CullMode;
            rsd.FillMode = (DX11.FillMode)description.FillMode;
            rsd.IsFrontCounterClockwise = description.FrontCounterClockwise;
            rsd.DepthBias = description.DepthBias;
            rsd.SlopeScaledDepthBias = description.SlopeScaledDepthBias;
            rsd.DepthBiasClamp = description.DepthBiasClamp;
            rsd.IsDepthClipEnabled = description.DepthClipEnable;
            rsd.IsScissorEnabled = description.ScissorEnable;
            rsd.IsMultisampleEnabled = description.MultisampleEnable;
            rsd.IsAntialiasedLineEnabled = description.AntialiasedLineEnable;

            return new DX11.RasterizerState(this.device, rsd);
        }

        /// <summary>
        /// Creates the state of the depth stencil.
        /// </summary>
        /// <param name="description">The description.</param>
        private DX11.DepthStencilState CreateDepthStencilState(DepthStencilStateDescription description)
        {
            var dssd = new DX11.DepthStencilStateDescription();

            dssd.IsDepthEnabled = description.DepthEnable;
            dssd.DepthComparison = (DX11.Comparison)description.DepthFunction;
            dssd.DepthWriteMask = description.DepthWriteMask ? DX11.DepthWriteMask.All : DX11.DepthWriteMask.Zero;
            dssd.IsStencilEnabled = description.StencilEnable;
            dssd.StencilReadMask = description.StencilReadMask;
            dssd.StencilWriteMask = description.StencilWriteMask;
            dssd.FrontFace.FailOperation = (DX11.StencilOperation)description.FrontFace.StencilFailOperation;
            dssd.FrontFace.PassOperation = (DX11.StencilOperation)description.FrontFace.StencilPassOperation;
            dssd.FrontFace.DepthFailOperation = (DX11.StencilOperation)description.FrontFace.StencilDepthFailOperation;
            dssd.FrontFace.Comparison = (DX11.Comparison)description.FrontFace.StencilFunction;

            dssd.BackFace.FailOperation = (DX11.StencilOperation)description.BackFace.StencilFailOperation;
            dssd.BackFace.PassOperation = (DX11.StencilOperation)description.BackFace.StencilPassOperation;
            dssd.BackFace.DepthFailOperation = (DX11.StencilOperation)description.BackFace.StencilDepthFailOperation;
            dssd.BackFace.Comparison = (DX11.Comparison)description.BackFace.StencilFunction;

            return new DX11.DepthStencilState(this.device, dssd);
        }

        /// <summary>
        /// Executes when the screen has changed its size.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SizeEventArgs"/> instance containing the event data.</param>
        private void OnScreenSizeChanged(object sender, SizeEventArgs e)
        {
            this.RefreshDefaultViewport();
        }

        /// <summary>
        /// Refresh Default Viewport.
        /// </summary>
        private void RefreshDefaultViewport()
        {
            this.defaultViewport = new Viewport(0, 0, this.adapter.Width, this.adapter.Height);
            this.defaultDepthRange = new DepthRange(0, 1);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.adapter.OnScreenSizeChanged -= OnScreenSizeChanged;
                    this.rasterizerStateCache.Clear();
                    this.blendStateCache.Clear();
                    this.depthStencilStateCache.Clear();

                    this.disposed = true;
                }
            }
        }
        #endregion
    }
}
