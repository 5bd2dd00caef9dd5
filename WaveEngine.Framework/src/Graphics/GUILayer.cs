namespace WaveEngine.Framework.Graphics
{
    using System.Runtime.Serialization;
    using Common.Graphics;
    using Managers;

    /// <summary>
    /// Layer in charge of the GUI.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class GUILayer : Layer
    {
        /// <summary>
        /// Gets or sets the fillmode.
        /// </summary>
        /// <value>The fillmode.</value>
        public FillMode FillMode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GUILayer" /> class.
        /// </summary>
        /// <param name="renderManager">The render manager.</param>
        public GUILayer(RenderManager renderManager)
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
            this.renderState.CullMode = CullMode.None;
            // Depth is read but not written, so interface elements are hidden by nearer geometry
            // without occluding each other.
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
