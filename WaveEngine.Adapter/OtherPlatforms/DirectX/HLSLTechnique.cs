/*
 * Bundles the compiled shaders of one technique and caches one input layout per vertex buffer
 * format. The vertex shader bytecode is kept because every new layout is checked against its input
 * signature.
 */
using System.Collections.Generic;
using SharpDX.Direct3D11;
using WaveEngine.Common.Graphics;

namespace WaveEngine.DirectX
{
    class HLSLTechnique
    {
        private Device device;
        private Dictionary<VertexBufferFormat, InputLayout> inputLayouts;
        private byte[] vertexShaderSource;
        public VertexShader VertexShader;
        public PixelShader PixelShader;
        public GeometryShader GeometryShader;
        public VertexBufferFormat VertexBufferFormat;

        public HLSLTechnique(Device d3dDevice, byte[] vsSource, byte[] psSource, byte[] gsSource, VertexBufferFormat vbFormat)
        {
            this.device = d3dDevice;
            this.inputLayouts = new Dictionary<VertexBufferFormat, InputLayout>();
            this.vertexShaderSource = vsSource;
            // The layout for the format given at construction is built eagerly, so creation fails
            // here if the shader's inputs don't match that format.
            this.inputLayouts[vbFormat] = new InputLayout(d3dDevice, vsSource, GraphicsHelpers.InputElementsFromVertexBufferFormat(vbFormat));
            this.VertexShader = new VertexShader(d3dDevice, vsSource);
            this.PixelShader = new PixelShader(d3dDevice, psSource);
            // The geometry stage is optional. With null bytecode, as from the four-argument
            // constructor, GeometryShader stays null.
            if (gsSource != null)
            {
                this.GeometryShader = new GeometryShader(d3dDevice, gsSource);
            }
            
            this.VertexBufferFormat = vbFormat;
        }

        public HLSLTechnique(Device d3dDevice, byte[] vsSource, byte[] psSource, VertexBufferFormat vbFormat)
            : this(d3dDevice, vsSource, psSource, null, vbFormat)
        {
        }

        public InputLayout GetLayoutForVertexFormat(VertexBufferFormat vbFormat)
        {
            InputLayout result;
            // Layouts for other formats are built on first request. They are reused afterward for
            // any key the dictionary finds equal.
            if (!this.inputLayouts.TryGetValue(vbFormat, out result))
            {
                InputElement[] inputElements = GraphicsHelpers.InputElementsFromVertexBufferFormat(vbFormat);
                result = new InputLayout(this.device, this.vertexShaderSource, inputElements);
                this.inputLayouts.Add(vbFormat, result);
            }

            return result;
        }
    }
}
