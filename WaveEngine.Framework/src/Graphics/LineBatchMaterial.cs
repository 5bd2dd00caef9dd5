using WaveEngine.Common.Graphics;
using VertexFormats = WaveEngine.Common.Graphics.VertexFormats;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Material to draw lines.
    /// </summary>
    internal class LineBatchMaterial : Material
    {
        /// <summary>
        /// The array is static, so every LineBatchMaterial instance passes these same
        /// ShaderTechnique objects to InitializeTechniques, and each registers them against its own
        /// material.
        /// </summary>
        private static ShaderTechnique[] techniques = new ShaderTechnique[] 
        { 
            new ShaderTechnique("LineBatchEffect", "Graphics", "vsLineBatch", "psLineBatch", VertexFormats.VertexPositionColor.VertexFormat)
        };

        /// <summary>
        /// Gets or sets CurrentTechnique.
        /// </summary>
        /// <value>
        /// The current technique.
        /// </value>
        public override string CurrentTechnique
        {
            get
            {
                // This must match the technique name declared in the static techniques array, or
                // CheckFormatCompatibility throws because the technique cannot be found.
                return "LineBatchEffect";
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineBatchMaterial" /> class.
        /// </summary>
        public LineBatchMaterial()
            : base(DefaultLayers.Alpha)
        {
        }

        /// <summary>
        /// Defaults the values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            // Runs after base.DefaultValues so the graphics device field is already set when the
            // techniques are initialized.
            this.InitializeTechniques(LineBatchMaterial.techniques);
        }

        /// <summary>
        /// Sets the parameters.
        /// </summary>
        /// <param name="cached">if set to <c>true</c> [cached].</param>
        public override void SetParameters(bool cached)
        {
        }
    }
}
