/*
 * Builds Direct3D 11 input-layout descriptions from an engine vertex format.
 * InputElementsFromVertexBufferFormat walks the vertex elements in order and uses the three
 * mapping methods to get each element's semantic name, DXGI format and byte size. Each element's
 * offset is the running total of the sizes before it, so the size and format mappings must agree
 * for the layout to match the real vertex data.
 */
using System;
using System.Collections.Generic;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using WaveEngine.Common.Graphics;
using Format = SharpDX.DXGI.Format;

namespace WaveEngine.Adapter.Graphics
{
    internal static class GraphicsHelpers
    {
        public static InputElement[] InputElementsFromVertexBufferFormat(
            VertexBufferFormat vbFormat)
        {
            List<InputElement> list = new List<InputElement>();
            // Running byte offset with no padding between elements. For example, Position
            // (Vector3), TextureCoordinate (Vector2) and Color give offsets 0, 12 and 20, for a
            // 24-byte vertex.
            int currentOffset = 0;
            foreach (VertexElementProperties element in vbFormat.VertexElements)
            {
                // Every element goes to input slot 0, so the layout describes a single interleaved
                // vertex buffer. UsageIndex becomes the semantic index, which tells apart, for
                // example, TEXCOORD0 from TEXCOORD1.
                list.Add(new InputElement(
                    InputElementName(element.Usage),
                    element.UsageIndex,
                    InputElementFormat(element.Format),
                    currentOffset,
                    0));

                currentOffset += InputElementSize(element.Format);
            }

            return list.ToArray();
        }

        public static string InputElementName(VertexElementUsage usage)
        {
            switch (usage)
            {
                case VertexElementUsage.Position:
                    return "POSITION";
                case VertexElementUsage.TextureCoordinate:
                    return "TEXCOORD";
                case VertexElementUsage.Normal:
                    return "NORMAL";
                case VertexElementUsage.Binormal:
                    return "BINORMAL";
                case VertexElementUsage.Tangent:
                    return "TANGENT";
                case VertexElementUsage.Color:
                    return "COLOR";
                case VertexElementUsage.BlendIndices:
                    return "BLENDINDICES";
                case VertexElementUsage.BlendWeight:
                    return "BLENDWEIGHT";
                default:
                    // A usage outside these eight names throws, so the whole layout fails rather
                    // than skipping the element.
                    throw new InvalidOperationException("usage not yet implemented");
            }
        }

        /// <summary>
        /// Each size must match the format returned by InputElementFormat: 4 bytes for the four
        /// 8-bit channels of Byte4 and Color, and 4 bytes per float component for the vectors. A
        /// format handled in one switch but not the other would throw.
        /// </summary>
        public static int InputElementSize(VertexElementFormat format)
        {
            switch (format)
            {
                case VertexElementFormat.Byte4:
                case VertexElementFormat.Color:
                    return 4;
                case VertexElementFormat.Vector2:
                    return 8;
                case VertexElementFormat.Vector3:
                    return 12;
                case VertexElementFormat.Vector4:
                    return 16;
                default:
                    throw new InvalidOperationException("format not yet implemented");
            }
        }

        public static Format InputElementFormat(VertexElementFormat format)
        {
            switch (format)
            {
                case VertexElementFormat.Color:
                case VertexElementFormat.Byte4:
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
    }
}
