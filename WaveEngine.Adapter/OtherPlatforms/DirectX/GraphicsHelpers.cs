/*
 * Translates the engine's vertex buffer description into Direct3D 11 input layout elements, and
 * converts a vector to its SharpDX raw form. InputElementsFromVertexBufferFormat walks the vertex
 * elements in order. For each one it gets the HLSL semantic from InputElementName, the DXGI format
 * from InputElementFormat and the byte width from InputElementSize, and that width advances the
 * running offset. The size and format tables must agree, because each element's offset is the sum
 * of the sizes before it. Any usage or format outside the switches throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.DirectX
{
    static class GraphicsHelpers
    {
        public static InputElement[] InputElementsFromVertexBufferFormat(VertexBufferFormat vbFormat)
        {
            List<InputElement> elements = new List<InputElement>();

            // Offsets are packed with no padding. For Position as Vector3 followed by
            // TextureCoordinate as Vector2, the elements land at bytes 0 and 12, and the offset
            // ends at 20.
            int byteOffset = 0;
            foreach (VertexElementProperties element in vbFormat.VertexElements)
            {
                // Every element goes into input slot 0, so the whole format describes one
                // interleaved vertex buffer. The usage index becomes the semantic index, so
                // TextureCoordinate with index 1 becomes TEXCOORD1.
                elements.Add(new InputElement(InputElementName(element.Usage), element.UsageIndex, InputElementFormat(element.Format), byteOffset, 0));
                byteOffset += InputElementSize(element.Format);
            }

            return elements.ToArray();
        }

        public static string InputElementName(VertexElementUsage usage)
        {
            // Returns the HLSL semantic name. Creating an input layout matches these names against
            // the vertex shader's input signature, so the shader must use these exact strings.
            switch (usage)
            {
                case VertexElementUsage.Position:
                    return "POSITION";

                case VertexElementUsage.Color:
                    return "COLOR";

                case VertexElementUsage.Normal:
                    return "NORMAL";

                case VertexElementUsage.Binormal:
                    return "BINORMAL";

                case VertexElementUsage.Tangent:
                    return "TANGENT";

                case VertexElementUsage.TextureCoordinate:
                    return "TEXCOORD";

                case VertexElementUsage.BlendIndices:
                    return "BLENDINDICES";

                case VertexElementUsage.BlendWeight:
                    return "BLENDWEIGHT";

                default:
                    throw new InvalidOperationException("usage not yet implemented");
            }
        }

        public static int InputElementSize(VertexElementFormat format)
        {
            // Sizes are the component count times 4 bytes. Color and Single take one 4-byte slot
            // because InputElementFormat maps them to four 8-bit normalized channels.
            switch (format)
            {
                case VertexElementFormat.Float:
                    return 1 * 4;

                case VertexElementFormat.Single:
                    return 1 * 4;

                case VertexElementFormat.Color:
                    return 1 * 4;

                case VertexElementFormat.Vector2:
                    return 2 * 4;

                case VertexElementFormat.Vector3:
                    return 3 * 4;

                case VertexElementFormat.Vector4:
                    return 4 * 4;

                default:
                    throw new InvalidOperationException("format not yet implemented");
            }
        }

        public static Format InputElementFormat(VertexElementFormat format)
        {
            switch (format)
            {
                case VertexElementFormat.Float:
                    return Format.R32_Float;

                case VertexElementFormat.Single:
                case VertexElementFormat.Color:
                    return Format.R8G8B8A8_UNorm;

                case VertexElementFormat.Vector2:
                    return Format.R32G32_Float;

                case VertexElementFormat.Vector3:
                    return Format.R32G32B32_Float;

                case VertexElementFormat.Vector4:
                    return Format.R32G32B32A32_Float;

                default:
                    throw new InvalidOperationException("format not yet implemented");
            }
        }

        public static void ToSharpDXVector(this Vector3 vector, out RawVector3 sharpDXVector)
        {
            sharpDXVector.X = vector.X;
            sharpDXVector.Y = vector.Y;
            sharpDXVector.Z = vector.Z;
        }
    }
}
