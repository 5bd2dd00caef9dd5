using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Managers;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Additive Layer.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class AdditiveLayer : Layer
    {
        /// <summary>
        /// Gets or sets the fillmode.
        /// </summary>
        /// <value>The fillmode.</value>
        public FillMode FillMode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdditiveLayer" /> class.
        /// </summary>
        /// <param name="renderManager">The render manager.</param>
        public AdditiveLayer(RenderManager renderManager)
            : base(renderManager)
        {
            // Solid is the default; set FillMode before the layer draws, since SetDevice copies it
            // into the render state.
            this.FillMode = FillMode.Solid;
        }

        /// <summary>
        /// Sets the device.
        /// </summary>
        protected internal override void SetDevice()
        {
            this.renderState.CullMode = CullMode.None;
            // Depth is read but not written, so additive items are hidden behind solid geometry
            // and blend over each other in draw order.
            this.renderState.DepthMode = DepthMode.Read;
            this.renderState.BlendMode = BlendMode.Additive;
            this.renderState.FillMode = this.FillMode;
            // Anisotropy is fixed at level two for this layer.
            this.renderState.MaxAnisotropy = AnisotropyLevel.Two;
        }

        /// <summary>
        /// Restores the device.
        /// </summary>
        protected internal override void RestoreDevice()
        {
        }
    }
}
