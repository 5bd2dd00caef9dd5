using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Adapter.Graphics
{
    using System.Reflection;
    using System.Runtime.InteropServices;
    using WaveEngine.Common.IO;

    /// <summary>
    /// This effect renders a single texture.
    /// </summary>
    internal class SpriteBatchEffect : Effect
    {
#pragma warning disable 649
        /// <summary>
        /// A constant buffer that stores the diffuse color and alpha values.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        private struct SpriteBatchEffectParameters
        {
            /// <summary>
            /// The explicit 16-byte layout packs the colour into the first twelve bytes and the
            /// alpha into the last four, matching one shader register.
            /// </summary>
            [FieldOffset(0)]
            public Vector3 DiffuseColor;
            /// <summary>
            /// Alpha must start at byte 12, immediately after the three floats of the colour, or
            /// the shader reads it from the wrong slot.
            /// </summary>
            [FieldOffset(12)]
            public float Alpha;
        }
#pragma warning restore 649

        /// <summary>
        /// Gets or sets a value indicating whether the alpha-only technique is used.
        /// </summary>
        public bool UseAlphaOnly { get; set; }

        /// <summary>
        /// Gets the name of the technique currently in use.
        /// </summary>
        public override string CurrentTechnique
        {
            get
            {
                // These names must match the technique names registered in the constructor.
                if (this.UseAlphaOnly)
                {
                    return "SpriteBatchEffectAlphaOnly";
                }

                return "SpriteBatchEffect";
            }
        }

        SpriteBatchEffectParameters shaderParameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteBatchEffect"/>
        /// class.
        /// </summary>
        /// <param name="graphics"> Render system. </param>
        public SpriteBatchEffect(IGraphics graphics)
        {
            this.UseAlphaOnly = false;
            this.SamplerMode = AddressMode.LinearClamp;
            // Sampling clamps at the texture edges, so sprites near the border do not pick up
            // texels wrapped from the opposite side.
            this.shaderParameters = new SpriteBatchEffectParameters();
            this.Parameters = this.shaderParameters;
            Assembly assembly = Assembly.GetAssembly(this.GetType());

            byte[] vertexShader = ResourceLoader.GetEmbeddedResourceData(assembly, "WaveEngine.Adapter.Graphics.Shaders.SpriteBatchEffectvsSpriteBatch.fxo");

            byte[] pixelShader = ResourceLoader.GetEmbeddedResourceData(assembly, "WaveEngine.Adapter.Graphics.Shaders.SpriteBatchEffectpsSpriteBatch.fxo");
            graphics.ShaderManager.CreateTechnique(this, "SpriteBatchEffect", vertexShader, pixelShader, WaveEngine.Common.Graphics.VertexFormats.VertexPositionColorTexture.VertexFormat);

            // Both techniques share the vertex shader loaded above; only the pixel shader is
            // swapped for the alpha-only variant.
            pixelShader = ResourceLoader.GetEmbeddedResourceData(assembly, "WaveEngine.Adapter.Graphics.Shaders.SpriteBatchEffectpsSpriteBatchAlphaOnly.fxo");
            graphics.ShaderManager.CreateTechnique(this, "SpriteBatchEffectAlphaOnly", vertexShader, pixelShader, WaveEngine.Common.Graphics.VertexFormats.VertexPositionColorTexture.VertexFormat);
        }

        /// <summary>
        /// Sets the shader parameters.
        /// </summary>
        public override void SetParameters()
        {
            // The tint is always opaque white, so sprite colour comes only from the vertex colour.
            this.shaderParameters.DiffuseColor = WaveEngine.Common.Graphics.Color.White.ToVector3();
            this.shaderParameters.Alpha = 1.0f;

            // The struct is reassigned after each update, so Parameters receives the new values.
            this.Parameters = this.shaderParameters;
        }
    }
}
