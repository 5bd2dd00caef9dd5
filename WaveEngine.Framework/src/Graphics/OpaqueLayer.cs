using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Managers;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Opaque Layer
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class OpaqueLayer : Layer
    {
        /// <summary>
        /// Gets or sets the fill mode.
        /// </summary>
        /// <value>
        /// The fill mode.
        /// </value>
        public FillMode FillMode { get; set; }

        /// <summary>
        /// Initializes the Render State with the specified RenderSystem. The State is configured to draw with Back-to-Front culling,
        /// Opaque blending and default depth buffer configuration.
        /// </summary>
        /// <param name="renderManager">The GraphicsDevice</param>
        public OpaqueLayer(RenderManager renderManager)
            : base(renderManager)
        {
            // Solid is the default. SetDevice copies this value into the render state each time
            // the layer draws.
            this.FillMode = FillMode.Solid;
        }

        /// <summary>
        /// Sets the device.
        /// </summary>
        protected internal override void SetDevice()
        {
            // Cull, depth and blend are all set every time, because earlier layers may have
            // changed them. RestoreDevice is empty because the next layer sets its own state.
            this.renderState.CullMode = CullMode.BackFace;
            this.renderState.DepthMode = DepthMode.Default;
            this.renderState.BlendMode = BlendMode.None;
            this.renderState.FillMode = this.FillMode;
            this.renderState.MaxAnisotropy = AnisotropyLevel.Level1;
        }

        /// <summary>
        /// Restores the device.
        /// </summary>
        protected internal override void RestoreDevice()
        {
        }
    }
}
