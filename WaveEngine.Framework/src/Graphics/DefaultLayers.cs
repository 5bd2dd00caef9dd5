/*
 * DefaultLayers defines the built-in render layer ids 0 to 5, from Opaque to Debug, and a
 * description for each. Every description property builds a new RenderLayerDescription on each
 * get, filling in name, depth range and id, then setting rasterizer, blend and depth-stencil modes
 * through the IRenderLayerMode interface. Opaque and Skybox use opaque blending with the default
 * depth-stencil state and back-face culling of opposite windings. Alpha, Additive, GUI and Debug
 * disable culling and use the depth-read state with alpha or additive blending.
 */
using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Defines the default layers.
    /// </summary>
    public static class DefaultLayers
    {
        /// <summary>
        /// The opaque layer identifier
        /// </summary>
        public static readonly int Opaque = 0;

        /// <summary>
        /// The opaque layer description
        /// </summary>
        public static RenderLayerDescription OpaqueLayer
        {
            get
            {
                // Uses the full depth range and the layer's id constant.
                RenderLayerDescription description = new RenderLayerDescription()
                {
                    Name = "Opaque",
                    DepthRange = DepthRange.Default,
                    Id = DefaultLayers.Opaque,
                };

                // Rasterizer, blend and depth-stencil modes are assigned through the
                // IRenderLayerMode interface.
                IRenderLayerMode mode = description;
                // Counter-clockwise faces are culled, with depth clipping, full opaque blending
                // and the default depth-stencil state.
                mode.RasterizeMode = RasterizeStateEnum.CullCounterClockwiseDepthClipped;
                mode.BlendMode = BlendStateEnum.Opaque;
                mode.DepthStencilMode = DepthStencilStateEnum.Default;
                return description;
            }
        }

        /// <summary>
        /// The skybox layer identifier
        /// </summary>
        public static readonly int Skybox = 1;

        /// <summary>
        /// The skybox layer description
        /// </summary>
        public static RenderLayerDescription SkyboxLayer
        {
            get
            {
                RenderLayerDescription description = new RenderLayerDescription()
                {
                    Name = "Skybox",
                    DepthRange = new DepthRange(0.999f, 1.0f),
                    Id = DefaultLayers.Skybox,
                };

                IRenderLayerMode mode = description;
                // Culls clockwise faces, the opposite winding to the Opaque layer.
                mode.RasterizeMode = RasterizeStateEnum.CullClockwiseDepthClipped;
                mode.BlendMode = BlendStateEnum.Opaque;
                mode.DepthStencilMode = DepthStencilStateEnum.Default;
                return description;
            }
        }

        /// <summary>
        /// The alpha layer identifier
        /// </summary>
        public static readonly int Alpha = 2;
        /// <summary>
        /// The alpha layer description
        /// </summary>
        public static RenderLayerDescription AlphaLayer
        {
            get
            {
                RenderLayerDescription description = new RenderLayerDescription()
                {
                    Name = "Alpha",
                    DepthRange = DepthRange.Default,
                    Id = DefaultLayers.Alpha,
                };

                IRenderLayerMode mode = description;
                // No culling, so both sides of transparent surfaces are drawn, blended by alpha
                // with the depth-read state.
                mode.RasterizeMode = RasterizeStateEnum.CullNone;
                mode.BlendMode = BlendStateEnum.Alpha;
                mode.DepthStencilMode = DepthStencilStateEnum.DepthRead;
                return description;
            }
        }

        /// <summary>
        /// The Additive layer identifier
        /// </summary>
        public static readonly int Additive = 3;
        /// <summary>
        /// The Additive layer description
        /// </summary>
        public static RenderLayerDescription AdditiveLayer
        {
            get
            {
                RenderLayerDescription description = new RenderLayerDescription()
                {
                    Name = "Additive",
                    DepthRange = DepthRange.Default,
                    Id = DefaultLayers.Additive,
                };

                IRenderLayerMode mode = description;
                // Same as Alpha except for additive blending; Camera2D.AllowLayer rejects additive
                // layers in the forward pass.
                mode.RasterizeMode = RasterizeStateEnum.CullNone;
                mode.BlendMode = BlendStateEnum.Additive;
                mode.DepthStencilMode = DepthStencilStateEnum.DepthRead;
                return description;
            }
        }

        /// <summary>
        /// The GUI layer identifier
        /// </summary>
        public static readonly int GUI = 4;
        /// <summary>
        /// The GUI layer description
        /// </summary>
        public static RenderLayerDescription GUILayer
        {
            get
            {
                RenderLayerDescription description = new RenderLayerDescription()
                {
                    Name = "GUI",
                    DepthRange = DepthRange.Default,
                    IsGUILayer = true,
                    Id = DefaultLayers.GUI,
                };

                IRenderLayerMode mode = description;
                mode.RasterizeMode = RasterizeStateEnum.CullNone;
                mode.BlendMode = BlendStateEnum.Alpha;
                mode.DepthStencilMode = DepthStencilStateEnum.DepthRead;
                return description;
            }
        }

        /// <summary>
        /// The Debug layer identifier
        /// </summary>
        public static readonly int Debug = 5;

        /// <summary>
        /// The Debug layer description
        /// </summary>
        public static RenderLayerDescription DebugLayer
        {
            get
            {
                RenderLayerDescription description = new RenderLayerDescription()
                {
                    Name = "Debug",
                    DepthRange = DepthRange.Default,
                    Id = DefaultLayers.Debug,
                };

                IRenderLayerMode mode = description;
                // Debug drawing uses the same modes as the Alpha layer, under its own id.
                mode.RasterizeMode = RasterizeStateEnum.CullNone;
                mode.BlendMode = BlendStateEnum.Alpha;
                mode.DepthStencilMode = DepthStencilStateEnum.DepthRead;
                return description;
            }
        }
    }
}
