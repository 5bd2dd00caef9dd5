/*
 * Defines an editor layer type that keeps OpaqueLayer rendering unchanged; its constructor only
 * forwards the render manager.
 */
namespace WaveEditor.Viewport.EditorHelpers.Layers
{
    public class Grid3DEditorLayer : WaveEngine.Framework.Graphics.OpaqueLayer
    {
        public Grid3DEditorLayer(WaveEngine.Framework.Managers.RenderManager renderManager) : base(renderManager)
        {
        }
    }
}
