using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;

namespace WaveEngine.Adapter.Graphics
{
    /// <summary>
    /// Represents a HLSL shader.
    /// </summary>
    internal class HLSLShader
    {
        /// <summary>
        /// The techniques
        /// </summary>
        public Dictionary<string, HLSLTechnique> Techniques;

        /// <summary>
        /// The matrices stream.
        /// </summary>
        private DataStream matricesStream;

        /// <summary>
        /// The data box for matrices.
        /// </summary>
        internal DataBox MatricesBox;

        /// <summary>
        /// The parameters stream.
        /// </summary>
        private DataStream parametersStream;

        /// <summary>
        /// The data box for parameters.
        /// </summary>
        internal DataBox ParametersBox;

        /// <summary>
        /// The matrix buffer.
        /// </summary>
        public Buffer MatrixBuffer;

        /// <summary>
        /// The parameter buffer.
        /// </summary>
        public Buffer ParameterBuffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="HLSLShader" /> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        /// <param name="d3dDevice">The d3d device.</param>
        public HLSLShader(Common.Graphics.Effect effect, Device d3dDevice)
        {
            this.Techniques = new Dictionary<string, HLSLTechnique>();

            // Sized from the marshaled size of the runtime type of effect.Matrices. Direct3D 11
            // requires constant buffer sizes to be multiples of 16 bytes. Default usage without
            // CPU access means the buffer can't be mapped and must be filled by a context update.
            this.MatrixBuffer = new Buffer(d3dDevice, Marshal.SizeOf(effect.Matrices.GetType()), ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0);
            // Unmanaged staging memory of the same byte size. Its pointer is what MatricesBox
            // hands to the upload.
            this.matricesStream = new DataStream(Marshal.SizeOf(effect.Matrices.GetType()), true, true);
            this.MatricesBox = new DataBox(this.matricesStream.DataPointer);

            // Parameters may be null. Then the parameter buffer, stream and box stay unset, and
            // SetParameterData must not be called.
            if (effect.Parameters != null)
            {
                int parametersSize = (Marshal.SizeOf(effect.Parameters.GetType()) + 15) & ~15;
                this.ParameterBuffer = new Buffer(d3dDevice, parametersSize, ResourceUsage.Default, BindFlags.ConstantBuffer, CpuAccessFlags.None, ResourceOptionFlags.None, 0);
                this.parametersStream = new DataStream(parametersSize, true, true);
                this.ParametersBox = new DataBox(this.parametersStream.DataPointer);
            }
        }

        /// <summary>
        /// Sets the matrix data.
        /// </summary>
        /// <param name="matrices">The matrices.</param>
        public void SetMatrixData(object matrices)
        {
            // The object must marshal to the same type as effect.Matrices at construction, because
            // the stream holds exactly that many bytes.
            Marshal.StructureToPtr(matrices, this.matricesStream.DataPointer, true);
            this.MatricesBox.DataPointer = this.matricesStream.DataPointer;
            // A constant buffer has no rows or slices, so both pitches stay zero.
            this.MatricesBox.RowPitch = 0;
            this.MatricesBox.SlicePitch = 0;
        }

        /// <summary>
        /// Sets the parameter data.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void SetParameterData(object parameters)
        {
            // The same size rule as for matrices applies, here against effect.Parameters.
            Marshal.StructureToPtr(parameters, this.parametersStream.DataPointer, true);
            this.ParametersBox.DataPointer = this.parametersStream.DataPointer;
            this.ParametersBox.RowPitch = 0;
            this.ParametersBox.SlicePitch = 0;
        }
    }
}
