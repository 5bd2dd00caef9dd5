/*
 * Builds the material that draws batched lines in the alpha layer. The constructor picks the HLSL
 * or GLSL shader pair from resources embedded in this assembly, based on the platform's adapter
 * type. It then registers that pair with the graphics device as one technique over
 * position-and-color vertices. CurrentTechnique reports that same technique name, and
 * SetParameters is empty, so no per-draw parameters are sent.
 */
using System.Reflection;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.IO;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;
using VertexFormats = WaveEngine.Common.Graphics.VertexFormats;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// LineBatch Efect
    /// </summary>
    internal class LineBatchEffect : Material
    {
        /// <summary>
        /// Patteen used to generate the shader path
        /// </summary>
        private const string ShaderPathPattern = "{0}.Graphics.Shaders.{1}.LineBatch.{2}";

        /// <summary>
        /// Directx lineBatch effect VS id
        /// </summary>
        private const string DXLineBatchEffectVS = "LineBatchvsLineBatch.fxo";

        /// <summary>
        /// Directx lineBatch effect PS id
        /// </summary>
        private const string DXLineBatchEffectPS = "LineBatchpsLineBatch.fxo";

        /// <summary>
        /// OpenGL lineBatch effect VS id
        /// </summary>
        private const string GLLineBatchEffectVS = "LineBatchvsLineBatch.vert";

        /// <summary>
        /// OpenGL lineBatch effect PS id
        /// </summary>
        private const string GLLineBatchEffectPS = "LineBatchpsLineBatch.frag";

        /// <inheritdoc/>
        public override string CurrentTechnique
        {
            // Must equal the technique name passed to CreateTechnique in the constructor.
            get { return "LineBatchEffect"; }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LineBatchEffect" /> class.
        /// </summary>
        public LineBatchEffect() 
            : base(DefaultLayers.Alpha)
        {
            // The adapter type read from the platform decides which shader language is loaded.
            var platform = WaveServices.Platform;

            // Shader resources are read from the assembly that defines this class, and its simple
            // name is the first part of each resource path.
            var thisAsm = typeof(LineBatchEffect).GetTypeInfo().Assembly;
            var assemblyName = thisAsm.GetName().Name;

            this.graphicsDevice = WaveServices.GraphicsDevice;
            string shaderType;
            byte[] vsData, psData;
            // Every adapter other than DirectX takes the GLSL branch.
            if (platform.AdapterType == AdapterType.DirectX)
            {
                shaderType = "HLSL";
                // The pattern resolves to e.g.
                // "{assembly}.Graphics.Shaders.HLSL.LineBatch.LineBatchvsLineBatch.fxo" for the
                // vertex shader.
                vsData = ResourceLoader.GetEmbeddedResourceData(thisAsm, string.Format(LineBatchEffect.ShaderPathPattern, assemblyName, shaderType, LineBatchEffect.DXLineBatchEffectVS));
                psData = ResourceLoader.GetEmbeddedResourceData(thisAsm, string.Format(LineBatchEffect.ShaderPathPattern, assemblyName, shaderType, LineBatchEffect.DXLineBatchEffectPS));
            }
            else
            {
                shaderType = "GLSL";
                vsData = ResourceLoader.GetEmbeddedResourceData(thisAsm, string.Format(LineBatchEffect.ShaderPathPattern, assemblyName, shaderType, LineBatchEffect.GLLineBatchEffectVS));
                psData = ResourceLoader.GetEmbeddedResourceData(thisAsm, string.Format(LineBatchEffect.ShaderPathPattern, assemblyName, shaderType, LineBatchEffect.GLLineBatchEffectPS));
            }

            // Registers the shader bytes on this material; the vertex format tells the device each
            // vertex carries a position and a color.
            WaveServices.GraphicsDevice.CreateTechnique(
                this,
                "LineBatchEffect",
                vsData,
                psData,
                VertexFormats.VertexPositionColor.VertexFormat);
        }

        /// <inheritdoc/>
        public override void SetParameters(bool cached)
        {            
        }
    }
}
