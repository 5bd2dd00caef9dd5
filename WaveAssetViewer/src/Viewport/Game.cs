/*
 * Hosts the viewer's engine game. ShowAsset turns a successful export into a new screen context,
 * and GetThumbnail asks that context's asset scene for image bytes. Each context built here puts a
 * MainScene first and the asset scene or scenes after it, so asset scenes can reach it at index
 * zero.
 */
using System.Threading.Tasks;
using WaveAssetViewer.Viewport.Manager;
using WaveAssetViewer.Viewport.Scenes;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Services;

namespace WaveAssetViewer.Viewport
{
    public class Game : WaveEngine.Framework.Game, IAssetViewport
    {
        public override void Initialize(IApplication application)
        {
            base.Initialize(application);
        }

        /// <summary>
        /// Shows the asset.
        /// </summary>
        /// <param name="exportResult">The export result.</param>
        public void ShowAsset(ExportResult exportResult)
        {
            // A failed or empty export (an excluded asset gives no output) shows nothing and
            // leaves the current screen as it is.
            if (exportResult != null && exportResult.Success && exportResult.AssetInfo != null && exportResult.Outputs.Count > 0)
            {
                // Sprite sheets are the only asset type that gets a second scene. Every other type
                // leaves subScene null and takes the single-scene branch below.
                AAssetScene scene = null;
                AAssetScene subScene = null;

                var asset = exportResult.AssetInfo.Asset;
                
                if (asset is SpriteSheetModel)
                {
                    scene = new SpriteSheetScene();
                    subScene = new SpriteAnimationScene();
                }
                else if (asset is TextureModel)
                {
                    scene = new TextureScene();
                }
                else if (asset is ModelAssetModel)
                {
                    scene = new ModelScene();
                }
                else if (asset is SoundModel)
                {
                    scene = new SoundScene();
                }
                else if (asset is FontModel)
                {
                    scene = new FontScene();
                }
                else if (asset is CubeMapModel)
                {
                    scene = new CubeMapScene();
                }

                // Any asset type not matched above returns here and leaves the current screen
                // unchanged.
                if (scene == null)
                {
                    return;
                }

                // Scenes read ExportInfo while building and ending. For example, the cube map
                // scene loads its texture from the first output, and every asset scene unloads all
                // outputs on End.
                scene.ExportInfo = exportResult;
                scene.Game = this;

                if (subScene != null)
                {
                    subScene.ExportInfo = exportResult;
                    subScene.Game = this;

                    var screen = new ScreenContext(new MainScene() { ExportResult = exportResult }, scene, subScene);

                    WaveServices.ScreenContextManager.To(screen, true);
                }
                else
                {
                    // To new context
                    var screen = new ScreenContext(new MainScene() { ExportResult = exportResult }, scene);

                    WaveServices.ScreenContextManager.To(screen, true);
                }
            }
        }

        public void Clear()
        {
        }

        public async Task<byte[]> GetThumbnail()
        {
            // Uses the first AAssetScene the current context yields. The result is null when that
            // scene reports no thumbnail or finds no camera.
            var result = await WaveServices.ScreenContextManager.CurrentContext.FindScene<AAssetScene>(false).CreateThumbnail();
            return result;
        }
    }
}
