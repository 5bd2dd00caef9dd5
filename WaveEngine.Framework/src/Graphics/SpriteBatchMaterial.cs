/*
 * Material for sprite batches on the Alpha layer. Its two techniques share a vertex shader and
 * differ only in the pixel shader, and UseAlphaOnly chooses between them. On each uncached
 * SetParameters call, it binds Texture with SamplerState at slot 0 and publishes a constant white
 * diffuse color.
 */
using System.Runtime.InteropServices;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Graphics.VertexFormats;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Graphics
{
    internal class SpriteBatchMaterial : Material
    {
        private static ShaderTechnique[] techniques;
        private static GraphicsDevice graphics;
        private SpriteBatchEffectParameters shaderParameters;

        public bool UseAlphaOnly { get; set; }

        /// <summary>
        /// The returned names must match the technique names in the static table below.
        /// </summary>
        public override string CurrentTechnique
        {
            get
            {
                if (this.UseAlphaOnly)
                {
                    return "SpriteBatchEffectAlphaOnly";
                }
                else
                {
                    return "SpriteBatchEffect";
                }
            }
        }

        public Texture Texture { get; set; }

        public SamplerStateDescription SamplerState { get; set; }

        static SpriteBatchMaterial()
        {
            techniques = new ShaderTechnique[]
            {
                new ShaderTechnique(
                    "SpriteBatchEffect",
                    "Graphics",
                    "vsSpriteBatch",
                    "psSpriteBatch",
                    VertexPositionColorTexture.VertexFormat,
                    null,
                    null),

                new ShaderTechnique(
                    "SpriteBatchEffectAlphaOnly",
                    "Graphics",
                    "vsSpriteBatch",
                    "psSpriteBatchAlphaOnly",
                    VertexPositionColorTexture.VertexFormat,
                    null,
                    null)
            };

            // The device is read once, when the type is first used, and is shared by every
            // instance.
            graphics = WaveServices.GraphicsDevice;
        }

        public SpriteBatchMaterial(IGraphics graphics)
            : base(DefaultLayers.Alpha)
        {
            this.UseAlphaOnly = false;
            this.shaderParameters = new SpriteBatchEffectParameters();
            this.Parameters = this.shaderParameters;

            this.InitializeTechniques(techniques);
        }

        public override void SetParameters(bool cached)
        {
            base.SetParameters(cached);

            if (!cached)
            {
                if (this.Texture != null)
                {
                    // The sampler description is passed along with the texture, so the material's
                    // own SamplerState applies to slot 0.
                    graphics.SetTexture(this.Texture, 0, this.SamplerState, TextureSlotUsage.Diffuse);
                }

                // The diffuse color is always white, with alpha forced to 1 after conversion. The
                // struct is then reassigned to Parameters because the stored copy does not see
                // later field writes.
                Color.White.ToVector4(ref this.shaderParameters.DiffuseColor);
                this.shaderParameters.DiffuseColor.W = 1f;
                this.Parameters = this.shaderParameters;
            }
        }

        /// <summary>
        /// The explicit layout pins DiffuseColor at offset 0 inside a 16-byte block, the size of
        /// one four-float vector.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Ansi, Size = 16)]
        private struct SpriteBatchEffectParameters
        {
            [FieldOffset(0)]
            public Vector4 DiffuseColor;
        }
    }
}
