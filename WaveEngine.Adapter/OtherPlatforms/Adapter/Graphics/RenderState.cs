/*
 * Translates the engine's abstract render settings into Direct3D 11 pipeline state through
 * SharpDX. The constructor prebuilds the rasterizer, depth-stencil and blend state objects the
 * class binds, so a property setter records its value and binds one of these cached objects on the
 * device context instead of creating state per call. Rasterizer states sit in a three-dimensional
 * table keyed by cull mode, fill mode and depth bias, and each of those three setters also reads
 * the current values of the other two. Viewport and scissor values go straight to the rasterizer,
 * and the adapter's screen-size event keeps the default viewport and the full-window scissor in
 * step with the window.
 */
using SharpDX.Direct3D11;
using System;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;
using BlendState = SharpDX.Direct3D11.BlendState;
using CullMode = WaveEngine.Common.Graphics.CullMode;
using DepthStencilState = SharpDX.Direct3D11.DepthStencilState;
using FillMode = WaveEngine.Common.Graphics.FillMode;
using Viewport = WaveEngine.Common.Graphics.Viewport;

namespace WaveEngine.Adapter.Graphics
{
    /// <summary>
    /// Rendering State
    /// </summary>
    public class RenderState : IRenderState, IDisposable
    {
        /// <summary>
        /// Supplies the device and context at construction, the current width and height for the
        /// default viewport and full-window scissor, and the resize event.
        /// </summary>
        private Adapter adapter;

        /// <summary>
        /// Context that every setter binds state on.
        /// </summary>
        private DeviceContext d3dContext;

        /// <summary>
        /// Last values assigned; cull, fill and bias together select the bound rasterizer state.
        /// </summary>
        private CullMode cullMode;
        private DepthMode depthMode;
        private BlendMode blendMode;
        private FillMode fillMode;
        private AddressMode samplerMode;
        private Viewport viewport;
        /// <summary>
        /// Covers the whole adapter surface and is rebuilt on resize; assigning null to Viewport
        /// binds it.
        /// </summary>
        private Viewport defaultViewport;

        /// <summary>
        /// Indexed [cull, fill, bias] by the enums' integer values.
        /// </summary>
        private readonly RasterizerState[,,] rasterizerStates;

        /// <summary>
        /// Depth states for no depth test, test without writing, and test with writing.
        /// </summary>
        private readonly DepthStencilState none;
        private readonly DepthStencilState read;
        private readonly DepthStencilState write;

        private readonly BlendState additive;
        private readonly BlendState alphaBlend;
        private readonly BlendState opaque;
        private readonly BlendState nonPremultiplied;

        /// <summary>
        /// The rectangle is kept while the test is off, so turning the test back on restores it.
        /// </summary>
        private bool scissorTestEnabled;
        private Rectangle scissorRectangle;
        private DepthBias depthBias;

        private bool disposed;

        /// <summary>
        /// Gets or sets the cull mode active in the render state.
        /// </summary>
        /// <value>The cull mode active in the render state</value>
        public CullMode CullMode
        {
            get
            {
                return this.cullMode;
            }

            set
            {
                this.cullMode = value;
                // Reads the current fill mode and bias as well, so changing only the cull mode
                // keeps them; an enum value outside the table's bounds makes the indexing throw.
                this.d3dContext.Rasterizer.State = this.rasterizerStates[(int)this.cullMode, (int)this.fillMode, (int)this.depthBias];
            }
        }

        /// <summary>
        /// Gets or sets the fill mode active in the render state.
        /// </summary>
        /// <value>The fill mode active in the render state</value>
        public FillMode FillMode
        {
            get
            {
                return this.fillMode;
            }

            set
            {
                this.fillMode = value;
                // Same lookup as CullMode, so the cull mode and bias already set are kept.
                this.d3dContext.Rasterizer.State = this.rasterizerStates[(int)this.cullMode, (int)this.fillMode, (int)this.depthBias];
            }
        }

        /// <summary>
        /// Gets or sets the rasterizer state bias
        /// </summary>
        /// <value>Depth bias</value>
        public DepthBias DepthBias
        {
            get
            {
                return this.depthBias;
            }

            set
            {
                this.depthBias = value;
                // Same lookup as CullMode, so the cull and fill modes already set are kept.
                this.d3dContext.Rasterizer.State = this.rasterizerStates[(int)this.cullMode, (int)this.fillMode, (int)this.depthBias];
            }
        }

        /// <summary>
        /// Gets or sets the depth mode to use.
        /// </summary>
        /// <value>The depth mode to use</value>
        public DepthMode DepthMode
        {
            get
            {
                return this.depthMode;
            }

            set
            {
                this.depthMode = value;
                switch (this.depthMode)
                {
                    case DepthMode.DepthRead:
                    // Any value not matched below also binds the read-only depth state.
                    default:
                        this.d3dContext.OutputMerger.DepthStencilState = this.read;
                        break;
                    case DepthMode.DepthWrite:
                        this.d3dContext.OutputMerger.DepthStencilState = this.write;
                        break;
                    case DepthMode.None:
                        this.d3dContext.OutputMerger.DepthStencilState = this.none;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the blend mode to use.
        /// </summary>
        /// <value>The blend mode to use.</value>
        public BlendMode BlendMode
        {
            get
            {
                return this.blendMode;
            }

            set
            {
                this.blendMode = value;
                // A value other than these four changes only the stored field; the bound blend
                // state stays as it was.
                switch (this.blendMode)
                {
                    case Common.Graphics.BlendMode.Additive: this.d3dContext.OutputMerger.BlendState = this.additive; break;
                    case Common.Graphics.BlendMode.AlphaBlend: this.d3dContext.OutputMerger.BlendState = this.alphaBlend; break;
                    case Common.Graphics.BlendMode.Opaque: this.d3dContext.OutputMerger.BlendState = this.opaque; break;
                    case Common.Graphics.BlendMode.NonPremultiplied: this.d3dContext.OutputMerger.BlendState = this.nonPremultiplied; break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the sampler mode.
        /// </summary>
        /// <value>The sampler mode.</value>
        public AddressMode SamplerMode
        {
            get
            {
                return this.samplerMode;
            }

            set
            {
                this.samplerMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the level anisotropic of sampling used
        /// </summary>
        public AnisotropyLevel MaxAnisotropy { get; set; }

        /// <summary>
        /// Gets or sets the viewport.
        /// </summary>
        public Viewport Viewport
        {
            get
            {
                return this.viewport;
            }

            set
            {
                // After this the getter returns the default viewport object, not null.
                if (value == null)
                {
                    this.viewport = this.defaultViewport;
                }
                else
                {
                    this.viewport = value;
                }

                // Binds the position, size and depth range of whichever viewport was chosen.
                this.d3dContext.Rasterizer.SetViewport(this.viewport.X, this.viewport.Y, this.viewport.Width, this.viewport.Height, this.viewport.MinDepth, this.viewport.MaxDepth);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is scissor enabled.
        /// </summary>
        public bool ScissorTestEnabled
        {
            get
            {
                return this.scissorTestEnabled;
            }

            set
            {
                this.scissorTestEnabled = value;
                // Every rasterizer state is created with scissoring enabled, so the hardware test
                // is always on; turning it off here means binding a rectangle that covers the
                // whole adapter surface.
                if (!value)
                {
                    this.d3dContext.Rasterizer.SetScissorRectangle(0, 0, this.adapter.Width, this.adapter.Height);
                }
                else
                {
                    // Direct3D takes left, top, right and bottom, so X 10, Y 20, Width 100, Height
                    // 50 becomes (10, 20, 110, 70).
                    this.d3dContext.Rasterizer.SetScissorRectangle(this.scissorRectangle.X, this.scissorRectangle.Y, this.scissorRectangle.X + this.scissorRectangle.Width, this.scissorRectangle.Y + this.scissorRectangle.Height);
                }
            }
        }

        /// <summary>
        /// Gets or sets the scissor rectangle.
        /// </summary>
        /// <value>The scissor rectangle.</value>
        public Rectangle ScissorRectangle
        {
            get
            {
                return this.scissorRectangle;
            }

            set
            {
                this.scissorRectangle = value;

                // While the test is off the rectangle is only stored; enabling the test later
                // applies it.
                if (this.scissorTestEnabled)
                {
                    // Calculate the right and the bottom for the scissor rect
                    int right = value.X + value.Width;
                    int bottom = value.Y + value.Height;

                    this.d3dContext.Rasterizer.SetScissorRectangle(value.X, value.Y, right, bottom);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderState" /> class.
        /// </summary>
        /// <param name="adapter">The <see cref="Adapter" /> instance.</param>
        public RenderState(Adapter adapter)
        {
            this.adapter = adapter;
            this.d3dContext = adapter.GraphicsDevice.ContextDirect3D;
            // The device is needed only here, to create the state objects.
            Device d3dDevice = adapter.GraphicsDevice.DeviceDirect3D;

            // The default viewport must exist before the Viewport setter runs on the next line.
            this.RefreshDefaultViewport();
            this.Viewport = this.defaultViewport;
            // Starts as the full surface, so enabling the scissor test without setting a rectangle
            // clips nothing.
            this.scissorRectangle = new Rectangle(0, 0, this.adapter.Width, this.adapter.Height);
            this.ScissorTestEnabled = false;
            // Each dimension is sized by the enum's name count, which assumes the values run from
            // zero with no gaps.
            this.rasterizerStates = new RasterizerState[Enum.GetNames(typeof(CullMode)).Length, Enum.GetNames(typeof(FillMode)).Length, Enum.GetNames(typeof(DepthBias)).Length];
            // Fills all 18 combinations (3 cull modes, 2 fill modes, 3 biases) that the setters
            // can index.
            this.CreateRasterizeState(d3dDevice, CullMode.None, FillMode.Solid, DepthBias.None);
            this.CreateRasterizeState(d3dDevice, CullMode.CullClockwiseFace, FillMode.Solid, DepthBias.None);
            this.CreateRasterizeState(d3dDevice, CullMode.CullCounterClockwiseFace, FillMode.Solid, DepthBias.None);

            this.CreateRasterizeState(d3dDevice, CullMode.None, FillMode.Wireframe, DepthBias.None);
            this.CreateRasterizeState(d3dDevice, CullMode.CullClockwiseFace, FillMode.Wireframe, DepthBias.None);
            this.CreateRasterizeState(d3dDevice, CullMode.CullCounterClockwiseFace, FillMode.Wireframe, DepthBias.None);

            this.CreateRasterizeState(d3dDevice, CullMode.None, FillMode.Solid, DepthBias.Shadow);
            this.CreateRasterizeState(d3dDevice, CullMode.CullClockwiseFace, FillMode.Solid, DepthBias.Shadow);
            this.CreateRasterizeState(d3dDevice, CullMode.CullCounterClockwiseFace, FillMode.Solid, DepthBias.Shadow);

            this.CreateRasterizeState(d3dDevice, CullMode.None, FillMode.Wireframe, DepthBias.Shadow);
            this.CreateRasterizeState(d3dDevice, CullMode.CullClockwiseFace, FillMode.Wireframe, DepthBias.Shadow);
            this.CreateRasterizeState(d3dDevice, CullMode.CullCounterClockwiseFace, FillMode.Wireframe, DepthBias.Shadow);

            this.CreateRasterizeState(d3dDevice, CullMode.None, FillMode.Solid, DepthBias.Pancaking);
            this.CreateRasterizeState(d3dDevice, CullMode.CullClockwiseFace, FillMode.Solid, DepthBias.Pancaking);
            this.CreateRasterizeState(d3dDevice, CullMode.CullCounterClockwiseFace, FillMode.Solid, DepthBias.Pancaking);

            this.CreateRasterizeState(d3dDevice, CullMode.None, FillMode.Wireframe, DepthBias.Pancaking);
            this.CreateRasterizeState(d3dDevice, CullMode.CullClockwiseFace, FillMode.Wireframe, DepthBias.Pancaking);
            this.CreateRasterizeState(d3dDevice, CullMode.CullCounterClockwiseFace, FillMode.Wireframe, DepthBias.Pancaking);

            // With depth disabled nothing is tested or written; read tests without writing; write
            // tests and writes.
            this.none = new DepthStencilState(d3dDevice, this.CreateDepthStencilStateDescription(false, DepthWriteMask.Zero));
            this.read = new DepthStencilState(d3dDevice, this.CreateDepthStencilStateDescription(true, DepthWriteMask.Zero));
            this.write = new DepthStencilState(d3dDevice, this.CreateDepthStencilStateDescription(true, DepthWriteMask.All));

            // Factor and mask live on the context, not in the blend state objects, so they persist
            // across blend switches; a mask of -1 sets every bit, so every sample is written, and
            // no state below uses the blend factor.
            this.d3dContext.OutputMerger.BlendFactor = new SharpDX.Color4(1f, 1f, 1f, 1f);
            this.d3dContext.OutputMerger.BlendSampleMask = -1;
            // Blending is off, so the source color replaces the destination.
            this.opaque = new BlendState(d3dDevice, this.CreateBlendDescription(SharpDX.Direct3D11.BlendOption.One, SharpDX.Direct3D11.BlendOption.Zero, false));
            // Expects premultiplied color: source (0.5, 0, 0, 0.5) over destination (0, 0, 1, 1)
            // gives color 0.5·1 + (0, 0, 1)·0.5 = (0.5, 0, 0.5) and alpha 0.5 + 1·0.5 = 1.
            this.alphaBlend = new BlendState(d3dDevice, this.CreateBlendDescription(SharpDX.Direct3D11.BlendOption.One, SharpDX.Direct3D11.BlendOption.InverseSourceAlpha, true));
            // Adds source to destination for both color and alpha, so 0.3 over 0.5 gives 0.8 per
            // channel.
            this.additive = new BlendState(d3dDevice, this.CreateBlendDescription(SharpDX.Direct3D11.BlendOperation.Add, SharpDX.Direct3D11.BlendOperation.Add, SharpDX.Direct3D11.BlendOption.One, SharpDX.Direct3D11.BlendOption.One, SharpDX.Direct3D11.BlendOption.One, SharpDX.Direct3D11.BlendOption.One, true));
            // Multiplies the source color by its own alpha at blend time, for colors not
            // premultiplied.
            this.nonPremultiplied = new BlendState(d3dDevice, this.CreateBlendDescription(SharpDX.Direct3D11.BlendOption.SourceAlpha, SharpDX.Direct3D11.BlendOption.InverseSourceAlpha, true));

            // The default viewport and the full-window scissor rectangle follow resizes; a
            // viewport already bound is not reapplied.
            this.adapter.OnScreenSizeChanged += this.OnScreenSizeChanged;
        }

        /// <summary>
        /// Releases all resources used by this <see cref="T:System.Object" />.
        /// </summary>
        public void Dispose()
        {
            // Detaching first stops the adapter from calling into this instance after disposal.
            this.adapter.OnScreenSizeChanged -= this.OnScreenSizeChanged;
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Refreshes only the fallback viewport and leaves the bound one alone; the scissor is
        /// reset only while the test is off, so a rectangle in use is kept.
        /// </summary>
        private void OnScreenSizeChanged(object sender, SizeEventArgs e)
        {
            this.RefreshDefaultViewport();
            if (!this.scissorTestEnabled)
            {
                this.d3dContext.Rasterizer.SetScissorRectangle(0, 0, this.adapter.Width, this.adapter.Height);
            }
        }

        private void RefreshDefaultViewport()
        {
            this.defaultViewport = new Viewport(0, 0, this.adapter.Width, this.adapter.Height);
        }

        /// <summary>
        /// Builds one rasterizer state for a cull, fill and bias combination and stores it where
        /// the setters look it up.
        /// </summary>
        private void CreateRasterizeState(Device device, CullMode cullMode, FillMode fillMode, DepthBias depthBias)
        {
            int biasValue;
            float biasFactor;

            // Direct3D adds DepthBias units of the smallest resolvable depth step plus
            // SlopeScaledDepthBias times the triangle's depth slope; at a slope of 0.5, Shadow
            // adds one unit plus 0.5 and Pancaking adds one unit minus 0.5.
            switch (depthBias)
            {
                case DepthBias.Shadow:
                    biasValue = 1;
                    biasFactor = 1;
                    break;

                case DepthBias.Pancaking:
                    biasValue = 1;
                    biasFactor = -1;
                    break;

                default:
                    biasValue = 0;
                    biasFactor = 0;
                    break;
            }

            // Converts by arithmetic on the engine enums: Direct3D numbers cull modes None 1,
            // Front 2, Back 3 and fill modes Wireframe 2, Solid 3, so the engine values must line
            // up with these offsets; clockwise triangles count as front faces here.
            var rasterizerStateDescription = new RasterizerStateDescription
            {
                CullMode = (SharpDX.Direct3D11.CullMode)(cullMode + 1),
                FillMode = (SharpDX.Direct3D11.FillMode)(3 - (int)fillMode),
                IsFrontCounterClockwise = false,
                DepthBias = biasValue,
                SlopeScaledDepthBias = biasFactor,
                DepthBiasClamp = 0f,
                IsDepthClipEnabled = true,
                IsScissorEnabled = true,
                IsMultisampleEnabled = false,
                IsAntialiasedLineEnabled = false
            };
            // Stored at the same indices the property setters compute.
            this.rasterizerStates[(int)cullMode, (int)fillMode, (int)depthBias] = new RasterizerState(device, rasterizerStateDescription);
        }

        /// <summary>
        /// Uses the same factors and an Add operation for color and alpha; only render target 0 is
        /// set, which Direct3D applies to every target while independent blending is off.
        /// </summary>
        private BlendStateDescription CreateBlendDescription(SharpDX.Direct3D11.BlendOption sourceBlend, SharpDX.Direct3D11.BlendOption destinationBlend, bool isBlendEnabled)
        {
            BlendStateDescription blendDesc = new BlendStateDescription();
            blendDesc.RenderTarget[0].IsBlendEnabled = isBlendEnabled;
            blendDesc.RenderTarget[0].BlendOperation = blendDesc.RenderTarget[0].AlphaBlendOperation = SharpDX.Direct3D11.BlendOperation.Add;
            blendDesc.RenderTarget[0].SourceBlend = blendDesc.RenderTarget[0].SourceAlphaBlend = sourceBlend;
            blendDesc.RenderTarget[0].DestinationBlend = blendDesc.RenderTarget[0].DestinationAlphaBlend = destinationBlend;
            blendDesc.RenderTarget[0].RenderTargetWriteMask = ColorWriteMaskFlags.All;

            return blendDesc;
        }

        /// <summary>
        /// Variant with separate operations and factors for the color and alpha channels.
        /// </summary>
        private BlendStateDescription CreateBlendDescription(SharpDX.Direct3D11.BlendOperation blendOperation, SharpDX.Direct3D11.BlendOperation alphaBlendOperation, SharpDX.Direct3D11.BlendOption sourceBlend, SharpDX.Direct3D11.BlendOption destinationBlend, SharpDX.Direct3D11.BlendOption sourceAlphaBlend, SharpDX.Direct3D11.BlendOption destinationAlphaBlend, bool isBlendEnabled)
        {
            BlendStateDescription blendDesc = new BlendStateDescription();
            blendDesc.RenderTarget[0].IsBlendEnabled = isBlendEnabled;
            blendDesc.RenderTarget[0].BlendOperation = blendOperation;
            blendDesc.RenderTarget[0].AlphaBlendOperation = alphaBlendOperation;
            blendDesc.RenderTarget[0].SourceBlend = sourceBlend;
            blendDesc.RenderTarget[0].DestinationBlend = destinationBlend;
            blendDesc.RenderTarget[0].SourceAlphaBlend = sourceAlphaBlend;
            blendDesc.RenderTarget[0].DestinationAlphaBlend = destinationAlphaBlend;
            blendDesc.RenderTarget[0].RenderTargetWriteMask = ColorWriteMaskFlags.All;

            return blendDesc;
        }

        /// <summary>
        /// Depth passes only when the incoming value is strictly less than the stored one, so equal
        /// depths fail; stencil is off, so the masks and face operations have no effect.
        /// </summary>
        private DepthStencilStateDescription CreateDepthStencilStateDescription(bool isDepthEnabled, DepthWriteMask depthWriteMask)
        {
            DepthStencilStateDescription depthStencilStateDescription = new DepthStencilStateDescription();
            depthStencilStateDescription.IsDepthEnabled = isDepthEnabled;
            depthStencilStateDescription.DepthWriteMask = depthWriteMask;
            depthStencilStateDescription.DepthComparison = Comparison.Less;
            depthStencilStateDescription.IsStencilEnabled = false;
            depthStencilStateDescription.StencilReadMask = 0xff;
            depthStencilStateDescription.StencilWriteMask = 0xff;
            depthStencilStateDescription.BackFace = depthStencilStateDescription.FrontFace = new DepthStencilOperationDescription()
            {
                Comparison = Comparison.Always,
                PassOperation = StencilOperation.Keep,
                FailOperation = StencilOperation.Keep,
                DepthFailOperation = StencilOperation.Keep
            };
            return depthStencilStateDescription;
        }

        /// <summary>
        /// Only sets the disposed flag, and only when called with true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.disposed = true;
                }
            }
        }
    }
}
