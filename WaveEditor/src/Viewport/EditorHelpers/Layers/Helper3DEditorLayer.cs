/*
 * Draws as an opaque layer but with alpha blending, and squeezes the viewport depth range to 0 to
 * 0.0001. That places every depth this layer writes at the near end of the depth buffer. SetDevice
 * saves the previous viewport in a field, and RestoreDevice puts it back, so the two calls must
 * run in pairs.
 */
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;

namespace WaveEditor.Viewport.EditorHelpers.Layers
{
    public class Helper3DEditorLayer : OpaqueLayer
    {
        private WaveEngine.Common.Graphics.Viewport oldViewport;

        public Helper3DEditorLayer(RenderManager renderManager) : base(renderManager)
        {
        }

        protected override void SetDevice()
        {
            base.SetDevice();

            this.renderState.BlendMode = BlendMode.AlphaBlend;

            // Modify the render state
            this.oldViewport = this.renderState.Viewport;
            // X, Y, width and height are copied over, so only the depth range changes.
            this.renderState.Viewport = new WaveEngine.Common.Graphics.Viewport(this.oldViewport.X, this.oldViewport.Y, this.oldViewport.Width, this.oldViewport.Height, 0, 0.0001f);
        }

        protected override void RestoreDevice()
        {
            // Restore the render state
            this.renderState.Viewport = this.oldViewport;
            
            // The viewport is restored first, so this layer's change is undone before the base
            // restores its own state.
            base.RestoreDevice();
        }
    }
}
