/*
 * Defines the render layers the scene editor adds on top of the engine's default layers and
 * installs them on a RenderManager. The editor layer ids run from 20 to 27, and each has a
 * property that builds a new description with its own rasterize, blend and depth-stencil states.
 * The static constructor fills two lists: the engine's layers alone, and the full editor order
 * that interleaves the editor layers among them. AddDefaultLayers replaces the manager's layers
 * with that editor list. RefreshLayers reorders the manager from a given list and then re-inserts
 * seven of the editor layers it already had.
 */
using System.Collections.Generic;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;

namespace WaveEditor.Core.Helpers
{
    public static class DefaultEditorLayers
    {
        /// <summary>
        /// RefreshLayers treats any registered layer whose id is at least Grid3D (20) and below
        /// RenderLayerDescription.UserEditorLayer as an editor layer to carry over.
        /// </summary>
        public static readonly int Grid3D = 20;

        public static readonly int Helper3D = 21;

        public static readonly int Helper2D = 22;

        public static readonly int GUI3D = 23;

        public static readonly int GUI2D = 24;

        public static readonly int Billboard = 25;

        public static readonly int Camera2D = 26;

        /// <summary>
        /// SpriteLayer is in neither list built by the static constructor. RefreshLayers registers
        /// it again only when the given list contains it.
        /// </summary>
        public static readonly int Sprite = 27;

        /*
         * Creating Grid3D Layer.
         */
        public static RenderLayerDescription Grid3DLayer
        {
            // Each read builds a new description. Unlike the other editor layers, the grid uses
            // opaque blending and the default depth-stencil state instead of DepthRead, and its
            // cull mode is the variant without Scissor.
            get
            {
                var layer = new RenderLayerDescription()
                {
                    Name = "Grid3DEditorLayer",
                    DepthRange = DepthRange.Default,
                    Id = Grid3D
                };
                ((IRenderLayerMode)layer).RasterizeMode = RasterizeStateEnum.CullCounterClockwise;
                ((IRenderLayerMode)layer).BlendMode = BlendStateEnum.Opaque;
                ((IRenderLayerMode)layer).DepthStencilMode = DepthStencilStateEnum.Default;
                return layer;
            }
        }

        /*
         * Creating Helper3D Layer.
         */
        public static RenderLayerDescription Helper3DLayer
        {
            get
            {
                // This is the only layer here whose depth is mapped into the narrow range 0 to
                // 0.0001 instead of DepthRange.Default.
                var layer = new RenderLayerDescription()
                {
                    Name = "Helper3DEditorLayer",
                    DepthRange = new DepthRange(0, 0.0001f),
                    Id = Helper3D
                };
                ((IRenderLayerMode)layer).RasterizeMode = RasterizeStateEnum.CullCounterClockwiseScissor;
                ((IRenderLayerMode)layer).BlendMode = BlendStateEnum.NonPremultiplied;
                ((IRenderLayerMode)layer).DepthStencilMode = DepthStencilStateEnum.DepthRead;
                return layer;
            }
        }

        /*
         * Creating Helper2D Layer.
         */
        public static RenderLayerDescription Helper2DLayer
        {
            get
            {
                var layer = new RenderLayerDescription()
                {
                    Name = "Helper2DEditorLayer",
                    DepthRange = DepthRange.Default,
                    Id = Helper2D
                };
                ((IRenderLayerMode)layer).RasterizeMode = RasterizeStateEnum.CullCounterClockwiseScissor;
                ((IRenderLayerMode)layer).BlendMode = BlendStateEnum.NonPremultiplied;
                ((IRenderLayerMode)layer).DepthStencilMode = DepthStencilStateEnum.DepthRead;
                return layer;
            }
        }

        /*
         * Creating GUI3D Layer.
         */
        public static RenderLayerDescription GUI3DLayer
        {
            get
            {
                var layer = new RenderLayerDescription()
                {
                    Name = "GUI3DEditorLayer",
                    DepthRange = DepthRange.Default,
                    Id = GUI3D
                };
                ((IRenderLayerMode)layer).RasterizeMode = RasterizeStateEnum.CullCounterClockwiseScissor;
                ((IRenderLayerMode)layer).BlendMode = BlendStateEnum.NonPremultiplied;
                ((IRenderLayerMode)layer).DepthStencilMode = DepthStencilStateEnum.DepthRead;
                return layer;
            }
        }

        /*
         * Creating GUI2D Layer.
         */
        public static RenderLayerDescription GUI2DLayer
        {
            get
            {
                // GUI2D is the only editor layer that sets IsGUILayer.
                var layer = new RenderLayerDescription()
                {
                    Name = "GUI2DEditorLayer",
                    DepthRange = DepthRange.Default,
                    IsGUILayer = true,
                    Id = GUI2D
                };
                ((IRenderLayerMode)layer).RasterizeMode = RasterizeStateEnum.CullCounterClockwiseScissor;
                ((IRenderLayerMode)layer).BlendMode = BlendStateEnum.NonPremultiplied;
                ((IRenderLayerMode)layer).DepthStencilMode = DepthStencilStateEnum.DepthRead;
                return layer;
            }
        }

        /*
         * Creating Billboard Layer.
         */
        public static RenderLayerDescription BillboardLayer
        {
            get
            {
                var layer = new RenderLayerDescription()
                {
                    Name = "BillboardEditorLayer",
                    DepthRange = DepthRange.Default,
                    Id = Billboard
                };
                ((IRenderLayerMode)layer).RasterizeMode = RasterizeStateEnum.CullCounterClockwiseScissor;
                ((IRenderLayerMode)layer).BlendMode = BlendStateEnum.NonPremultiplied;
                ((IRenderLayerMode)layer).DepthStencilMode = DepthStencilStateEnum.DepthRead;
                return layer;
            }
        }

        /*
         * Creating Camera2D Layer.
         */
        public static RenderLayerDescription Camera2DLayer
        {
            get
            {
                // Camera2D heads the editor list, and RefreshLayers puts it back just before the
                // engine's Opaque layer.
                var layer = new RenderLayerDescription()
                {
                    Name = "Camera2DEditorLayer",
                    DepthRange = DepthRange.Default,
                    Id = Camera2D
                };

                // Culls no faces: the sprite batch's quads (the 2D cameras' icons and frames)
                // wind counter-clockwise on the screen.
                ((IRenderLayerMode)layer).RasterizeMode = RasterizeStateEnum.CullNone;
                ((IRenderLayerMode)layer).BlendMode = BlendStateEnum.NonPremultiplied;
                ((IRenderLayerMode)layer).DepthStencilMode = DepthStencilStateEnum.DepthRead;
                return layer;
            }
        }

        /*
         * Creating Sprite Layer.
         */
        public static RenderLayerDescription SpriteLayer
        {
            get
            {
                // Unlike the other properties, SpriteLayer passes its states through the
                // constructor, culls clockwise faces and sets no DepthRange.
                return new RenderLayerDescription(
                    RasterizeStateEnum.CullClockwise,
                    BlendStateEnum.NonPremultiplied,
                    DepthStencilStateEnum.DepthRead)
                {
                    Name = "SpriteLayer",
                    Id = Sprite
                };
            }
        }

        /*
         * Creating the List of Non-Editors Layers.
         */
        public static List<RenderLayerDescription> DefaultLayerList { get; private set; }

        /*
         * Creating the List of Editors Layers.
         */
        public static List<RenderLayerDescription> DefaultEditorLayerList { get; private set; }

        /// <summary>
        /// Initializes the <see cref="DefaultEditorLayers"/> class.
        /// </summary>
        static DefaultEditorLayers()
        {
            // Both lists are filled once here. The editor properties return a new object on every
            // read, so changing a later property result does not change the descriptions stored in
            // these lists.
            DefaultLayerList = new List<RenderLayerDescription>();
            DefaultEditorLayerList = new List<RenderLayerDescription>();

            DefaultLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.OpaqueLayer);
            DefaultLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.SkyboxLayer);
            DefaultLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.AlphaLayer);
            DefaultLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.AdditiveLayer);
            DefaultLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.GUILayer);
            DefaultLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.DebugLayer);

            // List order is the order AddDefaultLayers registers the layers: Camera2D, then Opaque
            // and Grid3D, Skybox, Billboard before Alpha, Additive, the two helper layers, the
            // engine GUI layer, GUI3D and GUI2D, and Debug last.
            DefaultEditorLayerList.Add(Camera2DLayer);
            DefaultEditorLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.OpaqueLayer);
            DefaultEditorLayerList.Add(Grid3DLayer);
            DefaultEditorLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.SkyboxLayer);
            DefaultEditorLayerList.Add(BillboardLayer);
            DefaultEditorLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.AlphaLayer);
            DefaultEditorLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.AdditiveLayer);
            DefaultEditorLayerList.Add(Helper3DLayer);
            DefaultEditorLayerList.Add(Helper2DLayer);
            DefaultEditorLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.GUILayer);
            DefaultEditorLayerList.Add(GUI3DLayer);
            DefaultEditorLayerList.Add(GUI2DLayer);
            DefaultEditorLayerList.Add(WaveEngine.Framework.Graphics.DefaultLayers.DebugLayer);
        }

        /// <summary>
        /// Adds the layers.
        /// </summary>
        public static void AddDefaultLayers(RenderManager renderManager)
        {
            // The manager is cleared first, so calling this again does not register the same ids
            // twice.
            renderManager.RemoveAllLayers();

            foreach (var layer in DefaultEditorLayerList)
            {
                renderManager.RegisterLayer(new RenderLayer(layer));
            }
        }

        /// <summary>
        /// Refreshes the layers.
        /// </summary>
        /// <param name="renderLayers">The render layers.</param>
        /// <param name="renderManager">The render manager.</param>
        public static void RefreshLayers(List<RenderLayerDescription> renderLayers, RenderManager renderManager)
        {
            // Saves the editor layers registered now, before RemoveAllLayers below drops them.
            // Dictionary.Add throws if two registered layers share an id in that range.
            var layersToKeep = new Dictionary<int, RenderLayer>();

            foreach (var renderLayer in renderManager.Layers)
            {
                if (renderLayer.Id >= Grid3D &&
                    renderLayer.Id < RenderLayerDescription.UserEditorLayer)
                {
                    layersToKeep.Add(renderLayer.Id, renderLayer);
                }
            }

            var newOrderLayers = new List<RenderLayer>();
            foreach (var renderLayer in renderLayers)
            {
                // A layer already registered under the same id keeps its RenderLayer object and
                // only takes the new render state and name. An id the manager lacks gets a new
                // RenderLayer.
                var layer = renderManager.FindLayer(renderLayer.Id);
                if (layer != null)
                {
                    layer.RenderState = renderLayer.RenderState;
                    layer.Name = renderLayer.Name;
                    newOrderLayers.Add(layer);
                }
                else
                {
                    newOrderLayers.Add(new RenderLayer(renderLayer));
                }
            }

            // Everything is cleared and the given list is registered in its own order. The saved
            // editor layers return only in the steps after this loop.
            renderManager.RemoveAllLayers();

            foreach (var layer in newOrderLayers)
            {
                renderManager.RegisterLayer(layer);
            }

            // Re-inserts the saved editor layers relative to the engine layers: Camera2D before
            // Opaque, Grid3D after Opaque and Billboard before Alpha. Helper3D, Helper2D, GUI2D
            // and GUI3D are appended in that order. The indexer throws KeyNotFoundException if any
            // of these seven was not registered before the call, for example by AddDefaultLayers.
            renderManager.RegisterLayerBefore(layersToKeep[Camera2D], DefaultLayers.Opaque);
            renderManager.RegisterLayerAfter(layersToKeep[Grid3D], DefaultLayers.Opaque);
            renderManager.RegisterLayerBefore(layersToKeep[Billboard], DefaultLayers.Alpha);
            renderManager.RegisterLayer(layersToKeep[Helper3D]);
            renderManager.RegisterLayer(layersToKeep[Helper2D]);
            renderManager.RegisterLayer(layersToKeep[GUI2D]);
            renderManager.RegisterLayer(layersToKeep[GUI3D]);
        }
    }
}
