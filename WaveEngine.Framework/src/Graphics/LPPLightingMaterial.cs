using System.Runtime.InteropServices;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using VertexFormats = WaveEngine.Common.Graphics.VertexFormats;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Material of the light pre-pass: draws a light volume into the lighting target, reading
    /// the normals and depth that the G-buffer pass left in the current camera.
    /// </summary>
    public class LPPLightingMaterial : Material
    {
        /// <summary>
        /// The techniques, one for each kind of light, in the order of <see cref="Techniques"/>.
        /// </summary>
        private static ShaderTechnique[] techniques = new ShaderTechnique[]
        {
            new ShaderTechnique("DirectionalLight", "Graphics", "vsDirectionalLight", "psDirectionalLight", VertexFormats.VertexPosition.VertexFormat),
            new ShaderTechnique("PointLight", "Graphics", "vsPointLight", "psPointLight", VertexFormats.VertexPosition.VertexFormat),
            new ShaderTechnique("SpotLight", "Graphics", "vsSpotLight", "psSpotLight", VertexFormats.VertexPosition.VertexFormat),
        };

        /// <summary>
        /// The light parameters of the next draw.
        /// </summary>
        public LightParameters Light;

        /// <summary>
        /// The shader parameters.
        /// </summary>
        private LPPLightingParameters shaderParameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="LPPLightingMaterial"/> class.
        /// </summary>
        public LPPLightingMaterial()
            : base(DefaultLayers.Opaque)
        {
        }

        /// <summary>
        /// Gets or sets the technique, one of <see cref="Techniques"/>.
        /// </summary>
        public int Technique { get; set; }

        /// <summary>
        /// Gets the name of the current technique.
        /// </summary>
        public override string CurrentTechnique
        {
            get { return techniques[this.Technique].Name; }
        }

        /// <summary>
        /// Sets the shader parameters: the matrices, the light and the G-buffer of the camera.
        /// </summary>
        /// <param name="cached">Whether the parameters are cached.</param>
        public override void SetParameters(bool cached)
        {
            base.SetParameters(cached);

            Camera camera = this.renderManager != null ? this.renderManager.CurrentDrawingCamera : null;
            if (camera == null)
            {
                return;
            }

            Matrix viewProjection = camera.ViewProjection;
            this.shaderParameters.ViewProjectionInverse = Matrix.Invert(viewProjection);
            this.shaderParameters.CameraPosition = camera.Position;
            this.shaderParameters.LightPosition = this.Light.Position;
            this.shaderParameters.LightRange = this.Light.LightRange;
            this.shaderParameters.LightDirection = this.Light.Direction;
            this.shaderParameters.LightIntensity = this.Light.Intensity;
            this.shaderParameters.LightColor = this.Light.Color;
            this.shaderParameters.ConeAngle = this.Light.ConeAngle;
            this.Parameters = this.shaderParameters;

            // Slot 0 holds the normals, slot 1 the depth: the depth texture, or the second target
            // when depth cannot be read as a texture.
            if (camera.GBufferRT0 != null)
            {
                this.graphicsDevice.SetTexture(camera.GBufferRT0, 0);
            }

            if (camera.GBufferRT1 != null)
            {
                this.graphicsDevice.SetTexture(camera.GBufferRT1, 1);
            }
            else if (camera.GBufferDepthBuffer != null)
            {
                this.graphicsDevice.SetTexture(camera.GBufferDepthBuffer, 1);
            }
        }

        /// <summary>
        /// Loads the techniques.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.shaderParameters = new LPPLightingParameters();
            this.InitializeTechniques(LPPLightingMaterial.techniques);
        }

        /// <summary>
        /// The indexes of the techniques.
        /// </summary>
        public static class Techniques
        {
            /// <summary>
            /// A directional light, drawn as a full-screen quad.
            /// </summary>
            public const int DirectionalLight = 0;

            /// <summary>
            /// A point light, drawn as a sphere.
            /// </summary>
            public const int PointLight = 1;

            /// <summary>
            /// A spot light, drawn as a cone.
            /// </summary>
            public const int SpotLight = 2;
        }

        /// <summary>
        /// The light of a draw.
        /// </summary>
        public struct LightParameters
        {
            /// <summary>
            /// The position.
            /// </summary>
            public Vector3 Position;

            /// <summary>
            /// The direction.
            /// </summary>
            public Vector3 Direction;

            /// <summary>
            /// The color, red, green and blue from 0 to 1.
            /// </summary>
            public Vector3 Color;

            /// <summary>
            /// The intensity.
            /// </summary>
            public float Intensity;

            /// <summary>
            /// The range.
            /// </summary>
            public float LightRange;

            /// <summary>
            /// The cosine of half the cone angle.
            /// </summary>
            public float ConeAngle;
        }

        /// <summary>
        /// The shader parameters, in the layout of the constant buffer.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 128)]
        private struct LPPLightingParameters
        {
            [FieldOffset(0)]
            public Matrix ViewProjectionInverse;

            [FieldOffset(64)]
            public Vector3 CameraPosition;

            [FieldOffset(76)]
            public float LightRange;

            [FieldOffset(80)]
            public Vector3 LightPosition;

            [FieldOffset(92)]
            public float LightIntensity;

            [FieldOffset(96)]
            public Vector3 LightDirection;

            [FieldOffset(108)]
            public float ConeAngle;

            [FieldOffset(112)]
            public Vector3 LightColor;
        }
    }
}
