/*
 * Defines an editor layer type that keeps AlphaLayer rendering unchanged; its constructor only
 * forwards the render manager.
 */
namespace WaveEditor.Viewport.EditorHelpers.Layers
{
    public class BillboardEditorLayer : WaveEngine.Framework.Graphics.AlphaLayer
    {
        public BillboardEditorLayer(WaveEngine.Framework.Managers.RenderManager renderManager) : base(renderManager)
        {
        }
    }
}
