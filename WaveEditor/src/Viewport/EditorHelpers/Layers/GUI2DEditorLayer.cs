/*
 * Defines an editor layer type that keeps GUILayer rendering unchanged; its constructor only
 * forwards the render manager.
 */
namespace WaveEditor.Viewport.EditorHelpers.Layers
{
    public class GUI2DEditorLayer : WaveEngine.Framework.Graphics.GUILayer
    {
        public GUI2DEditorLayer(WaveEngine.Framework.Managers.RenderManager renderManager) : base(renderManager)
        {
        }
    }
}
