/*
 * Root scene placed first in each viewer screen context, with a fixed 2D camera on a gray
 * background. When created, it counts the other scenes in the current context. It collects one
 * render target per AddRenderTarget call, and once that count reaches zero it shows the first
 * collected target as a centered image.
 */
using System.Collections.Generic;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.UI;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;

namespace WaveAssetViewer.Viewport.Scenes
{
    public class MainScene : Scene
    {
        /// <summary>
        /// The export information
        /// </summary>
        public ExportResult ExportResult;

        /// <summary>
        /// The render targets
        /// </summary>
        private List<RenderTarget> renderTargets;

        /// <summary>
        /// The num remain scenes
        /// </summary>
        private int remainScenes;

        /// <summary>
        /// Creates the scene.
        /// </summary>
        protected override void CreateScene()
        {
            var camera = new FixedCamera2D("camera", Vector2.Center)
            {
                BackgroundColor = WaveEngine.Common.Graphics.Color.Gray,
            };

            this.EntityManager.Add(camera);

            var screenContext = WaveServices.ScreenContextManager.CurrentContext;
            // A sprite sheet context holds MainScene plus two asset scenes, so this count starts
            // at 2 and the image appears after the second call. Later calls drive the count below
            // zero and do not rebuild the image.
            this.remainScenes = screenContext.Count - 1;
            this.renderTargets = new List<RenderTarget>();
        }

        /// <summary>
        /// Adds the render target.
        /// </summary>
        /// <param name="renderTarget">The render target.</param>
        internal void AddRenderTarget(RenderTarget renderTarget)
        {
            this.renderTargets.Add(renderTarget);
            this.remainScenes--;
            if (this.remainScenes == 0)
            {
                this.CreateGrid();
            }
        }

        private void CreateGrid()
        {
            // Create a user interface
            var image = new Image("thumb", this.renderTargets[0])
            {
                HorizontalAlignment = WaveEngine.Framework.UI.HorizontalAlignment.Center,
                VerticalAlignment = WaveEngine.Framework.UI.VerticalAlignment.Center,
            };

            this.EntityManager.Add(image);
        }
    }
}
