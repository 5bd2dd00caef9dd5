/*
 * Base for the viewer scenes that each show one exported asset. It adds the editor's default
 * render layers, looks up the MainScene at index 0 of the current screen context, and on End
 * unloads every exported output it was given. Subclasses turn on thumbnails by overriding
 * HasThumbnail and can stage the view in PrepareThumbnailRender. CreateThumbnail then renders the
 * current context once into a square temporary target and returns its pixels as RGBA bytes.
 */
using System;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Exporter.Utils;
using WaveEditor.GTKUtils.Helpers;
using WaveAssetViewer.Viewport.Manager;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Threading;
using WaveEngine.Materials;

namespace WaveAssetViewer.Viewport.Scenes
{
    public abstract class AAssetScene : Scene
    {
        /// <summary>
        /// The main scene
        /// </summary>
        protected MainScene mainScene;

        /// <summary>
        /// The export information
        /// </summary>
        public ExportResult ExportInfo;

        /// <summary>
        /// The game
        /// </summary>
        public IAssetViewport Game;

        /// <summary>
        /// The viewport
        /// </summary>
        public WaveEngine.Common.Graphics.Viewport Viewport;

        /// <summary>
        /// Gets the target.
        /// </summary>
        /// <value>The target.</value>
        public RenderTarget RenderTarget
        {
            get;
            protected set;
        }

        /// <summary>
        /// Has a thumbnail?
        /// </summary>
        protected virtual bool HasThumbnail
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the scene.
        /// </summary>
        protected override void CreateScene()
        {
            DefaultEditorLayers.AddDefaultLayers(this.RenderManager);

            // Game.ShowAsset places a MainScene first in the contexts it builds. The cast gives
            // null if index 0 holds another scene type.
            this.mainScene = WaveServices.ScreenContextManager.CurrentContext[0] as MainScene;
        }

        /// <summary>
        /// Refreshes the scene.
        /// </summary>
        /// <param name="export">The export result.</param>
        public virtual void RefreshScene(ExportResult export)
        {
            // Layers come from the open project's render layer settings, so a project must be
            // loaded when this runs.
            DefaultEditorLayers.RefreshLayers(WaveEditorServices.ProjectService.CurrentProject.GameInfo.Settings.RenderLayers, this.RenderManager);

            this.ExportInfo = export;
        }

        /// <summary>
        /// Ends this instance.
        /// </summary>
        protected override void End()
        {
            base.End();

            // ExportInfo must be set before End runs. Each output path is unloaded from this
            // scene's asset manager.
            foreach (var output in this.ExportInfo.Outputs)
            {
                this.Assets.UnloadAsset(output.Path);
            }
        }

        protected virtual void PrepareThumbnailRender()
        {
        }

        /// <summary>
        /// Creates a thumbnail
        /// </summary>
        public virtual async Task<byte[]> CreateThumbnail()
        {
            // The base returns false, so scenes that don't override HasThumbnail give null without
            // rendering.
            if(!this.HasThumbnail)
            {
                return null;
            }

            // Runs before the render task so a subclass can move cameras or hide entities for the
            // shot.
            this.PrepareThumbnailRender();
            byte[] result = null;
            await WaveForegroundTask.Run(
                () =>
                {
                    var renderTarget = WaveServices.GraphicsDevice.RenderTargets.GetTemporalRenderTarget(PixbufHelper.ThumbnailSize, PixbufHelper.ThumbnailSize, PixelFormat.R8G8B8A8);
                    var scene = WaveServices.ScreenContextManager.CurrentContext;

                    Camera camera = null;
                    // The 3D camera is used over the 2D one. With neither, the task ends early and
                    // the method returns null.
                    if (this.RenderManager.ActiveCamera3D != null)
                    {
                        camera = this.RenderManager.ActiveCamera3D;
                    }
                    else if (this.RenderManager.ActiveCamera2D != null)
                    {
                        camera = this.RenderManager.ActiveCamera2D;
                    }
                    else
                    {
                        return;
                    }

                    // The camera draws one frame into the square target over a transparent
                    // background. It is then pointed back at the screen with the same gray
                    // background that MainScene uses.
                    camera.RenderTarget = renderTarget;
                    camera.BackgroundColor = Color.Transparent;

                    scene.Draw(TimeSpan.Zero);

                    camera.RenderTarget = null;
                    camera.BackgroundColor = Color.Gray;

                    var data = WaveServices.GraphicsDevice.RenderTargets.GetData(renderTarget);

                    // Four bytes per pixel, in R, G, B, A order, following the order GetData
                    // returns. For example, a thumbnail size of 64 gives 64 × 64 × 4 = 16384
                    // bytes.
                    byte[] finalData = new byte[4 * PixbufHelper.ThumbnailSize * PixbufHelper.ThumbnailSize];
                    var index = 0;
                    for (int i = 0; i < data.Length; i++)
                    {
                        finalData[index] = data[i].R;
                        finalData[index + 1] = data[i].G;
                        finalData[index + 2] = data[i].B;
                        finalData[index + 3] = data[i].A;
                        index += 4;
                    }

                    // Release the temporal render target
                    WaveServices.GraphicsDevice.RenderTargets.ReleaseTemporalRenderTarget(renderTarget);
                    result = finalData;
                });

            return result;
        }
    }
}
