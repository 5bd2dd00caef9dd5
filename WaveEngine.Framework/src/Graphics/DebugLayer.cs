using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Managers;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Layer in charge of the Debug objects.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class DebugLayer : Layer
    {
        /// <summary>
        /// Gets a value indicating whether this layer is skipped.
        /// </summary>
        protected override bool SkipLayer
        {
            get
            {                
                // Overriding the base check keeps debug drawing visible even when the layer would
                // otherwise be skipped.
                return false; // Force this layer to always render
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugLayer" /> class.
        /// </summary>
        /// <param name="renderManager">The render manager.</param>
        public DebugLayer(RenderManager renderManager)
            : base(renderManager)
        {
        }

        /// <summary>
        /// Sets the device.
        /// </summary>
        protected internal override void SetDevice()
        {
            this.renderState.BlendMode = BlendMode.AlphaBlend;
            this.renderState.CullMode = CullMode.None;
            // Depth is read but not written, so debug drawing is hidden by scene geometry without
            // occluding anything.
            this.renderState.DepthMode = DepthMode.Read;
            // Fill mode is always solid here and cannot be changed.
            this.renderState.FillMode = FillMode.Solid;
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
