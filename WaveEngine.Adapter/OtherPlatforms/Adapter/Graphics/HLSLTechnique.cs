using WaveEngine.Common.Graphics;
using SharpDX.Direct3D11;

namespace WaveEngine.Adapter.Graphics
{
    /// <summary>
    /// Represents a HLSL technique.
    /// </summary>
    internal class HLSLTechnique
    {
        /// <summary>
        /// The D3D device.
        /// </summary>
        private Device device;

        /// <summary>
        /// The input layouts.
        /// </summary>
        private System.Collections.Generic.Dictionary<VertexBufferFormat, InputLayout> inputLayouts;

        /// <summary>
        /// The vertex shader source.
        /// </summary>
        private byte[] vertexShaderSource;

        /// <summary>
        /// The vertex shader.
        /// </summary>
        public VertexShader VertexShader;

        /// <summary>
        /// The pixel shader.
        /// </summary>
        public PixelShader PixelShader;

        /// <summary>
        /// The vertex buffer format.
        /// </summary>
        public VertexBufferFormat VertexBufferFormat;

        /// <summary>
        /// Initializes a new instance of the <see cref="HLSLTechnique" /> class.
        /// </summary>
        /// <param name="d3dDevice">The D3D device.</param>
        /// <param name="vsSource">The vs source.</param>
        /// <param name="psSource">The ps source.</param>
        /// <param name="vbFormat">The vb format.</param>
        public HLSLTechnique(Device d3dDevice, byte[] vsSource, byte[] psSource, VertexBufferFormat vbFormat)
        {
            this.device = d3dDevice;
            this.inputLayouts = new System.Collections.Generic.Dictionary<VertexBufferFormat, InputLayout>();
            // The bytecode is kept because every later input layout has to be checked against the
            // vertex shader's input signature.
            this.vertexShaderSource = vsSource;
            // The layout for the technique's own format is built up front, so a mismatch with the
            // shader inputs fails here, not at draw time.
            this.inputLayouts[vbFormat] = new InputLayout(d3dDevice, vsSource, GraphicsHelpers.InputElementsFromVertexBufferFormat(vbFormat));
            this.VertexShader = new VertexShader(d3dDevice, vsSource);
            this.PixelShader = new PixelShader(d3dDevice, psSource);
            this.VertexBufferFormat = vbFormat;
        }

        /// <summary>
        /// Gets the layout for vertex format.
        /// </summary>
        /// <param name="vbFormat">The vb format.</param>
        /// <returns>Returns a layout for the vertex format.</returns>
        public InputLayout GetLayoutForVertexFormat(VertexBufferFormat vbFormat)
        {
            // Layouts are cached, one per vertex format. Creating one throws if the format's
            // elements don't satisfy the shader's input signature.
            if (!this.inputLayouts.ContainsKey(vbFormat))
            {
                inputLayouts[vbFormat] = new InputLayout(this.device, this.vertexShaderSource, GraphicsHelpers.InputElementsFromVertexBufferFormat(vbFormat));
            }

            return this.inputLayouts[vbFormat];
        }
    }
}
