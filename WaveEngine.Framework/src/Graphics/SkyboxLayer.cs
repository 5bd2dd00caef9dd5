using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Skybox layer for 3d cubemap skyboxes
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class SkyboxLayer : Layer
    {
        /// <summary>
        /// The viewport depth range is squeezed to [0.999, 1], so the skybox sits behind almost all
        /// other geometry.
        /// </summary>
        private const float SkyboxDepth = 0.999f;
        private Viewport skyBoxViewport;
        private Viewport oldViewport;

        /// <summary>
        /// Initializes a new instance of the <see cref="SkyboxLayer" /> class.
        /// </summary>
        /// <param name="renderManager">Render Manager param for constructor</param>
        public SkyboxLayer(RenderManager renderManager) : base(renderManager)
        {
            // This viewport is built from the screen size at construction. SetDevice builds its
            // own viewport from the current one instead.
            this.skyBoxViewport = new Viewport(
                0,
                0,
                WaveServices.Platform.ScreenWidth,
                WaveServices.Platform.ScreenHeight,
                SkyboxDepth,
                1);
        }

        /// <summary>
        /// Sets the device.
        /// </summary>
        protected internal override void SetDevice()
        {
            // The current viewport is saved so RestoreDevice can put it back. Only the viewport is
            // restored: the cull, depth and bias changes are left for the next layer to override.
            this.oldViewport = this.renderManager.GraphicsDevice.RenderState.Viewport;
            this.renderState.CullMode = CullMode.None;
            this.renderState.Viewport = new Viewport(
                this.oldViewport.X,
                this.oldViewport.Y,
                this.oldViewport.Width,
                this.oldViewport.Height,
                SkyboxDepth,
                1);
            // With depth off, the skybox neither tests nor writes depth, so it cannot hide
            // geometry drawn after it.
            this.renderState.DepthMode = DepthMode.None;
            this.renderState.DepthBias = DepthBias.None;
        }

        /// <summary>
        /// Restores the device.
        /// </summary>
        protected internal override void RestoreDevice()
        {
            this.renderState.Viewport = this.oldViewport;
        }
    }
}
