/*
 * Line material that picks one of four shader techniques from two switches, whether a Texture is
 * set and whether IsAligned is on, and feeds the shaders a small constant block. The technique
 * table and graphics device are static and are built once, when the type is first used. On every
 * uncached SetParameters call, an instance refreshes the camera position, the texture offset and
 * the diffuse texture.
 */
using System.Runtime.InteropServices;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Graphics.VertexFormats;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Graphics
{
    public class LineMaterial : Material
    {
        private static ShaderTechnique[] techniques;
        private static GraphicsDevice graphics;
        private LineMaterialParameters shaderParameters;

        public bool IsAligned { get; set; }
        public Texture Texture { get; set; }
        public Vector2 TextureOffset { get; set; }

        /// <summary>
        /// The returned names must match the technique names in the static table. A texture selects
        /// the DIFF variant, IsAligned selects ALIGN, and both together give DIFFALIGN.
        /// </summary>
        public override string CurrentTechnique
        {
            get
            {
                if (this.Texture != null)
                {
                    if (!this.IsAligned)
                    {
                        return "DIFF";
                    }
                    else
                    {
                        return "DIFFALIGN";
                    }
                }
                else
                {
                    if (!this.IsAligned)
                    {
                        return "Simple";
                    }
                    else
                    {
                        return"ALIGN";
                    }
                }
            }
        }

        static LineMaterial()
        {
            // All four techniques share the same shaders and vertex format and differ only in the
            // two define lists: ALIGN appears only in the first list, while DIFF appears in both.
            techniques = new ShaderTechnique[]
            {
                new ShaderTechnique(
                    "Simple",
                    "Graphics",
                    "vsLineMaterial",
                    "psLineMaterial",
                    VertexPositionColorTextureAxis.VertexFormat,
                    null,
                    null),

                new ShaderTechnique(
                    "DIFF",
                    "Graphics",
                    "vsLineMaterial",
                    "psLineMaterial",
                    VertexPositionColorTextureAxis.VertexFormat,
                    new[] { "DIFF" },
                    new[] { "DIFF" }),

                new ShaderTechnique(
                    "ALIGN",
                    "Graphics",
                    "vsLineMaterial",
                    "psLineMaterial",
                    VertexPositionColorTextureAxis.VertexFormat,
                    new[] { "ALIGN" },
                    null),

                new ShaderTechnique(
                    "DIFFALIGN",
                    "Graphics",
                    "vsLineMaterial",
                    "psLineMaterial",
                    VertexPositionColorTextureAxis.VertexFormat,
                    new[] { "DIFF", "ALIGN" },
                    new[] { "DIFF" })
            };

            // The device is captured once for the whole type, so every instance binds its texture
            // through the device that existed when the class was first used.
            graphics = WaveServices.GraphicsDevice;
        }

        public LineMaterial(IGraphics graphics)
            : base(DefaultLayers.Opaque)
        {
            this.IsAligned = false;
            this.shaderParameters = new LineMaterialParameters();
            this.Parameters = this.shaderParameters;

            this.InitializeTechniques(techniques);
        }

        public override void SetParameters(bool cached)
        {
            base.SetParameters(cached);

            // When cached is true only the base class runs, so the camera position, offset and
            // texture keep the values they were last given.
            if (!cached)
            {
                if (this.IsAligned &&
                    this.renderManager.CurrentDrawingCamera3D != null)
                {
                    // Aligned lines need the camera in the line's own space, which multiplying by
                    // the inverted world matrix provides. For example, a world translation of
                    // (5,0,0) and a camera at (5,0,10) give (0,0,10).
                    this.shaderParameters.CameraPosition =
                        Vector3.Transform(
                            this.renderManager.CurrentDrawingCamera3D.Position,
                            Matrix.Invert(this.Matrices.World));
                }

                this.shaderParameters.TextureOffset = this.TextureOffset;
                // shaderParameters is a struct, so the value stored in Parameters is a separate
                // copy. Reassigning it after the field writes is what publishes the new values.
                this.Parameters = this.shaderParameters;

                if (this.Texture != null)
                {
                    graphics.SetTexture(this.Texture, 0, TextureSlotUsage.Diffuse);
                }
            }
        }

        /// <summary>
        /// Dummy0 and Dummy1 fill the three-component camera position and the two-component offset
        /// out to four floats each, giving two 16-byte groups.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct LineMaterialParameters
        {
            public Vector3 CameraPosition;

            public float Dummy0;

            public Vector2 TextureOffset;

            public Vector2 Dummy1;
        }
    }
}
