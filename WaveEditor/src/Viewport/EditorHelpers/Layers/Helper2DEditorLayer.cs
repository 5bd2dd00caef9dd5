/*
 * Defines an editor layer type that keeps AlphaLayer rendering unchanged; its constructor only
 * forwards the render manager.
 */
namespace WaveEditor.Viewport.EditorHelpers.Layers
{
    public class Helper2DEditorLayer : WaveEngine.Framework.Graphics.AlphaLayer
    {
        public Helper2DEditorLayer(WaveEngine.Framework.Managers.RenderManager renderManager) : base(renderManager)
        {
        }
    }
}
