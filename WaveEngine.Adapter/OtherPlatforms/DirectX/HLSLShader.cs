/*
 * Holds the Direct3D 11 constant buffers for one effect and the unmanaged staging memory that
 * feeds them. The constructor sizes a matrix buffer from the marshalled size of the effect's
 * matrices type, and a parameter buffer when the effect has parameters. It also allocates a
 * matching DataStream for each buffer. SetMatrixData and SetParameterData marshal a struct into
 * that stream and point the public DataBox at it. The buffers use Default usage with no CPU
 * access, so the CPU cannot map them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace WaveEngine.DirectX
{
    class HLSLShader
    {
        public Dictionary<string, HLSLTechnique> Techniques;

        private DataStream matricesStream;
        internal DataBox MatricesBox;
        private DataStream parametersStream;
        internal DataBox ParametersBox;

        public Buffer MatrixBuffer;
        public Buffer ParameterBuffer;

        public HLSLShader(Effect effect, Device d3dDevice)
        {
            Techniques = new Dictionary<string, HLSLTechnique>();
            MatrixBuffer = new Buffer(
                d3dDevice,
                Marshal.SizeOf(effect.Matrices.GetType()),
                ResourceUsage.Default,
                BindFlags.ConstantBuffer,
                CpuAccessFlags.None,
                ResourceOptionFlags.None,
                0);

            // Resource DataStream
            this.matricesStream = new DataStream(
                Marshal.SizeOf(effect.Matrices.GetType()),
                true,
                true);

            this.MatricesBox = new DataBox(this.matricesStream.DataPointer);

            if (effect.Parameters != null)
            {
                Type parameterType = effect.Parameters.GetType();
                int byteSize = Marshal.SizeOf(parameterType);
                // Direct3D 11 requires constant buffer sizes to be multiples of 16 bytes. A
                // 36-byte parameter struct leaves a remainder of 4 and throws, while a 48-byte one
                // passes.
                if (byteSize % 16 != 0)
                {
                    string message = "Error: Windows.Adapter.HLSLShader.cs - > SizeInBytes should be divisible by 16";
                    throw new ArgumentException(message);
                }

                this.ParameterBuffer = new Buffer(
                    d3dDevice,
                    Marshal.SizeOf(parameterType),
                    ResourceUsage.Default,
                    BindFlags.ConstantBuffer,
                    CpuAccessFlags.None,
                    ResourceOptionFlags.None,
                    0);

                // Resource DataStream
                this.parametersStream = new DataStream(
                    Marshal.SizeOf(effect.Parameters.GetType()),
                    true,
                    true);

                this.ParametersBox = new DataBox(this.parametersStream.DataPointer);
            }
        }

        public void SetMatrixData(object matrices)
        {
            // The object passed in must marshal to the same layout the stream was sized for. The
            // pointer and zero pitches are reassigned on every call, so the box always describes
            // the single packed block.
            Marshal.StructureToPtr(matrices, this.matricesStream.DataPointer, true);
            this.MatricesBox.DataPointer = this.matricesStream.DataPointer;
            this.MatricesBox.RowPitch = 0;
            this.MatricesBox.SlicePitch = 0;
        }

        public void SetParameterData(object parameters)
        {
            Marshal.StructureToPtr(parameters, this.parametersStream.DataPointer, true);
            this.ParametersBox.DataPointer = this.parametersStream.DataPointer;
            this.ParametersBox.RowPitch = 0;
            this.ParametersBox.SlicePitch = 0;
        }
    }
}
