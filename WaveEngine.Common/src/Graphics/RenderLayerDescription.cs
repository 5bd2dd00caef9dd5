using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Describes a render layer of a project: its id, name and the presets its render state is
    /// built from. The presets are set through <see cref="IRenderLayerMode"/>.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Common.Graphics")]
    public class RenderLayerDescription : IRenderLayerMode
    {
        /// <summary>
        /// The highest id reserved for the editor's own layers; layers added by the user get
        /// higher ids.
        /// </summary>
        public static readonly int UserEditorLayer = 27;

        [DataMember]
        private RasterizeStateEnum rasterizeMode;

        [DataMember]
        private BlendStateEnum blendMode;

        [DataMember]
        private DepthStencilStateEnum depthStencilMode;

        [DataMember]
        private DepthRange depthRange;

        /// <summary>
        /// The render state built from the presets, or null until it is read again.
        /// </summary>
        private RenderStateDescription renderState;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderLayerDescription"/> class: back
        /// faces culled with depth clipped, opaque, depth tested and written.
        /// </summary>
        public RenderLayerDescription()
            : this(RasterizeStateEnum.CullCounterClockwiseDepthClipped, BlendStateEnum.Opaque, DepthStencilStateEnum.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderLayerDescription"/> class with the
        /// given presets, over the whole depth range.
        /// </summary>
        /// <param name="rasterizeMode">The rasterizer preset.</param>
        /// <param name="blendMode">The blend preset.</param>
        /// <param name="depthStencilMode">The depth preset.</param>
        public RenderLayerDescription(RasterizeStateEnum rasterizeMode, BlendStateEnum blendMode, DepthStencilStateEnum depthStencilMode)
        {
            this.rasterizeMode = rasterizeMode;
            this.blendMode = blendMode;
            this.depthStencilMode = depthStencilMode;
            this.depthRange = DepthRange.Default;
            this.CanDelete = true;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [DataMember]
        [NameKey]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the id, which render layers and materials refer to.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the layer draws the GUI.
        /// </summary>
        [DataMember]
        public bool IsGUILayer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user can remove the layer from the project.
        /// </summary>
        [DataMember]
        public bool CanDelete { get; set; }

        /// <summary>
        /// Gets or sets the part of the camera's depth range the layer draws in.
        /// </summary>
        public DepthRange DepthRange
        {
            get
            {
                return this.depthRange;
            }

            set
            {
                this.depthRange = value;
                this.renderState = null;
            }
        }

        /// <summary>
        /// Gets the render state built from the presets and the depth range.
        /// </summary>
        public RenderStateDescription RenderState
        {
            get
            {
                if (this.renderState == null)
                {
                    this.renderState = new RenderStateDescription
                    {
                        RasterizerState = ToRasterizerState(this.rasterizeMode),
                        BlendState = ToBlendState(this.blendMode),
                        DepthStencilState = ToDepthStencilState(this.depthStencilMode),
                        DepthRange = this.depthRange,
                    };
                }

                return this.renderState;
            }
        }

        /// <inheritdoc />
        RasterizeStateEnum IRenderLayerMode.RasterizeMode
        {
            get
            {
                return this.rasterizeMode;
            }

            set
            {
                this.rasterizeMode = value;
                this.renderState = null;
            }
        }

        /// <inheritdoc />
        BlendStateEnum IRenderLayerMode.BlendMode
        {
            get
            {
                return this.blendMode;
            }

            set
            {
                this.blendMode = value;
                this.renderState = null;
            }
        }

        /// <inheritdoc />
        DepthStencilStateEnum IRenderLayerMode.DepthStencilMode
        {
            get
            {
                return this.depthStencilMode;
            }

            set
            {
                this.depthStencilMode = value;
                this.renderState = null;
            }
        }

        /// <summary>
        /// Builds the rasterizer state of a preset. Without DepthClipped in its name the depth is
        /// clamped instead of clipped.
        /// </summary>
        /// <param name="mode">The preset.</param>
        /// <returns>The rasterizer state.</returns>
        private static RasterizerStateDescription ToRasterizerState(RasterizeStateEnum mode)
        {
            RasterizerStateDescription description = RasterizerStateDescription.Default;
            description.DepthClipEnable = false;
            switch (mode)
            {
                case RasterizeStateEnum.CullClockwise:
                    description.CullMode = CullMode.CullClockwiseFace;
                    break;
                case RasterizeStateEnum.CullCounterClockwise:
                    description.CullMode = CullMode.CullCounterClockwiseFace;
                    break;
                case RasterizeStateEnum.CullClockwiseDepthClipped:
                    description.CullMode = CullMode.CullClockwiseFace;
                    description.DepthClipEnable = true;
                    break;
                case RasterizeStateEnum.CullCounterClockwiseDepthClipped:
                    description.CullMode = CullMode.CullCounterClockwiseFace;
                    description.DepthClipEnable = true;
                    break;
                case RasterizeStateEnum.CullCounterClockwiseScissor:
                    description.CullMode = CullMode.CullCounterClockwiseFace;
                    description.ScissorEnable = true;
                    break;
                default:
                    description.CullMode = CullMode.None;
                    break;
            }

            return description;
        }

        /// <summary>
        /// Gets the blend state of a preset.
        /// </summary>
        /// <param name="mode">The preset.</param>
        /// <returns>The blend state.</returns>
        private static BlendStateDescription ToBlendState(BlendStateEnum mode)
        {
            switch (mode)
            {
                case BlendStateEnum.Alpha:
                    return BlendStates.AlphaBlend;
                case BlendStateEnum.Additive:
                    return BlendStates.Additive;
                case BlendStateEnum.NonPremultiplied:
                    return BlendStates.NonPremultiplied;
                default:
                    return BlendStates.Opaque;
            }
        }

        /// <summary>
        /// Gets the depth stencil state of a preset.
        /// </summary>
        /// <param name="mode">The preset.</param>
        /// <returns>The depth stencil state.</returns>
        private static DepthStencilStateDescription ToDepthStencilState(DepthStencilStateEnum mode)
        {
            switch (mode)
            {
                case DepthStencilStateEnum.DepthRead:
                    return DepthStencilStates.Read;
                default:
                    return DepthStencilStates.Write;
            }
        }
    }
}
