using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Managers;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Layer in charge of the alpha objects.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class AlphaLayer : Layer
    {
        /// <summary>
        /// Gets or sets the fillmode.
        /// </summary>
        /// <value>The fillmode.</value>
        public FillMode FillMode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlphaLayer" /> class.
        /// </summary>
        /// <param name="renderManager">The render manager.</param>
        public AlphaLayer(RenderManager renderManager)
            : base(renderManager)
        {
            // Solid is the default; SetDevice copies FillMode into the render state each time.
            this.FillMode = FillMode.Solid;
        }

        /// <summary>
        /// Sets the device.
        /// </summary>
        protected internal override void SetDevice()
        {
            this.renderState.BlendMode = BlendMode.AlphaBlend;
            // Point sampling with clamped addressing is set only for this layer among those shown.
            this.renderState.SamplerMode = AddressMode.PointClamp;
            this.renderState.CullMode = CullMode.None;
            // With depth read-only, alpha items are depth tested but blended in draw order without writing depth.
            this.renderState.DepthMode = DepthMode.Read;
            this.renderState.FillMode = this.FillMode;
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
