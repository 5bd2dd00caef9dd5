/*
 * Defines an editor layer type that keeps AlphaLayer rendering unchanged; its constructor only
 * forwards the render manager.
 */
namespace WaveEditor.Viewport.EditorHelpers.Layers
{
    public class GUI3DEditorLayer : WaveEngine.Framework.Graphics.AlphaLayer
    {
        public GUI3DEditorLayer(WaveEngine.Framework.Managers.RenderManager renderManager) : base(renderManager)
        {
        }
    }
}
