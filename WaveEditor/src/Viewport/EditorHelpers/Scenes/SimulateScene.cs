/*
 * Loads the project's current scene file into a fresh scene. It first registers every render layer
 * listed in the project's game settings, so the loaded entities can use them.
 */
using WaveEditor.Core;
using WaveEngine.Framework;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Services;

namespace WaveEditor.Viewport.EditorHelpers.Scenes
{
    public class SimulateScene : Scene
    {
        protected override void CreateScene()
        {
            // Register renderlayers
            foreach (var layer in WaveEditorServices.ProjectService.CurrentProject.GameInfo.Settings.RenderLayers)
            {
                this.RenderManager.RegisterLayer(new WaveEngine.Framework.Graphics.RenderLayer(layer));
            }

            var filePath = WaveEditorServices.ProjectService.CurrentScene.FullPath;
            if (!string.IsNullOrEmpty(filePath))
            {
                // The global model for the file is refreshed before loading, and serializer caches
                // are cleared after. With an empty path, the scene keeps only its layers.
                WaveServices.Assets.Global.RefreshModel<SceneModel>(filePath);
                this.Load(filePath);
                SerializerFactory.CleanAllCaches();
            }
        }
    }
}
