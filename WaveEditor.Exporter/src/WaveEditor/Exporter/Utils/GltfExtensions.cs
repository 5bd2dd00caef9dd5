using System;
using System.IO;
using glTFLoader.Schema;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEditor.Exporter.Utils
{
    /// <summary>
    /// Conversions from glTF values to the engine's.
    /// </summary>
    public static class GltfExtensions
    {
        /// <summary>
        /// Converts a glTF wrap mode to a texture address mode.
        /// </summary>
        /// <param name="wrap">The wrap mode.</param>
        /// <returns>The address mode.</returns>
        public static TextureAddressMode ToWave(this Sampler.WrapEnum wrap)
        {
            switch (wrap)
            {
                case Sampler.WrapEnum.CLAMP_TO_EDGE:
                    return TextureAddressMode.Clamp;
                case Sampler.WrapEnum.MIRRORED_REPEAT:
                    return TextureAddressMode.Mirror;
                default:
                    return TextureAddressMode.Wrap;
            }
        }

        /// <summary>
        /// Gets the file extension of an image MIME type.
        /// </summary>
        /// <param name="mimeType">The MIME type.</param>
        /// <returns>The extension, with its dot.</returns>
        public static string ToFileExtension(this Image.MimeTypeEnum? mimeType)
        {
            switch (mimeType)
            {
                case Image.MimeTypeEnum.image_png:
                    return ".png";
                case Image.MimeTypeEnum.image_jpeg:
                    return ".jpg";
                default:
                    throw new InvalidDataException("An embedded glTF image has no MIME type");
            }
        }

        /// <summary>
        /// Converts an RGB or RGBA factor to a colour.
        /// </summary>
        /// <param name="factor">The factor.</param>
        /// <returns>The colour, opaque.</returns>
        public static Color ToWaveColor(this float[] factor)
        {
            return new Color(factor[0], factor[1], factor[2]);
        }

        /// <summary>
        /// Gets the alpha of an RGBA factor.
        /// </summary>
        /// <param name="factor">The factor.</param>
        /// <returns>The alpha; 1 for an RGB factor.</returns>
        public static float ToWaveAlpha(this float[] factor)
        {
            return factor.Length > 3 ? factor[3] : 1;
        }

        /// <summary>
        /// Converts a glTF primitive mode to a primitive type.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="primitiveType">The primitive type.</param>
        /// <returns>False for modes the engine does not draw (points, line loops, fans).</returns>
        public static bool ToWavePrimitive(this MeshPrimitive.ModeEnum mode, out PrimitiveType primitiveType)
        {
            switch (mode)
            {
                case MeshPrimitive.ModeEnum.TRIANGLES:
                    primitiveType = PrimitiveType.TriangleList;
                    return true;
                case MeshPrimitive.ModeEnum.TRIANGLE_STRIP:
                    primitiveType = PrimitiveType.TriangleStrip;
                    return true;
                case MeshPrimitive.ModeEnum.LINES:
                    primitiveType = PrimitiveType.LineList;
                    return true;
                case MeshPrimitive.ModeEnum.LINE_STRIP:
                    primitiveType = PrimitiveType.LineStrip;
                    return true;
                default:
                    primitiveType = PrimitiveType.TriangleList;
                    return false;
            }
        }

        /// <summary>
        /// Gets the vertex usage of a glTF attribute name, such as TEXCOORD_1.
        /// </summary>
        /// <param name="attribute">The attribute name.</param>
        /// <param name="usage">The usage; Color for names without one.</param>
        /// <param name="index">The usage index (the number after the underscore).</param>
        public static void VertexUsageFromString(string attribute, out VertexElementUsage usage, out int index)
        {
            string semantic = attribute;
            index = 0;
            int underscore = attribute.LastIndexOf('_');
            if (underscore > 0 && int.TryParse(attribute.Substring(underscore + 1), out int parsed))
            {
                semantic = attribute.Substring(0, underscore);
                index = parsed;
            }

            switch (semantic)
            {
                case "POSITION":
                    usage = VertexElementUsage.Position;
                    break;
                case "NORMAL":
                    usage = VertexElementUsage.Normal;
                    break;
                case "TANGENT":
                    usage = VertexElementUsage.Tangent;
                    break;
                case "TEXCOORD":
                    usage = VertexElementUsage.TextureCoordinate;
                    break;
                case "JOINTS":
                    usage = VertexElementUsage.BlendIndices;
                    break;
                case "WEIGHTS":
                    usage = VertexElementUsage.BlendWeight;
                    break;
                default:
                    usage = VertexElementUsage.Color;
                    break;
            }
        }

        /// <summary>
        /// Converts a glTF vector to a Vector3.
        /// </summary>
        /// <param name="value">The three components.</param>
        /// <returns>The vector.</returns>
        public static Vector3 ToWaveVector3(this float[] value)
        {
            return new Vector3(value[0], value[1], value[2]);
        }

        /// <summary>
        /// Converts a glTF rotation (x, y, z, w) to a quaternion.
        /// </summary>
        /// <param name="value">The four components.</param>
        /// <returns>The quaternion.</returns>
        public static Quaternion ToWaveQuaternion(this float[] value)
        {
            return new Quaternion(value[0], value[1], value[2], value[3]);
        }

        /// <summary>
        /// Converts a glTF matrix (16 values, column after column) to a matrix. Read in order into
        /// M11..M44 it is the transpose, which is the engine's row-vector form of the same
        /// transform: the translation lands in M41..M43.
        /// </summary>
        /// <param name="value">The sixteen values.</param>
        /// <returns>The matrix.</returns>
        public static Matrix ToWaveMatrix(this float[] value)
        {
            return new Matrix(
                value[0], value[1], value[2], value[3],
                value[4], value[5], value[6], value[7],
                value[8], value[9], value[10], value[11],
                value[12], value[13], value[14], value[15]);
        }

        /// <summary>
        /// Gets the number of components of an accessor type.
        /// </summary>
        /// <param name="type">The accessor type.</param>
        /// <returns>The component count.</returns>
        public static int GetComponentCount(Accessor.TypeEnum type)
        {
            switch (type)
            {
                case Accessor.TypeEnum.SCALAR:
                    return 1;
                case Accessor.TypeEnum.VEC2:
                    return 2;
                case Accessor.TypeEnum.VEC3:
                    return 3;
                case Accessor.TypeEnum.VEC4:
                case Accessor.TypeEnum.MAT2:
                    return 4;
                case Accessor.TypeEnum.MAT3:
                    return 9;
                default:
                    return 16;
            }
        }

        /// <summary>
        /// Gets the size in bytes of a component type.
        /// </summary>
        /// <param name="componentType">The component type.</param>
        /// <returns>The size.</returns>
        public static int GetByteSize(Accessor.ComponentTypeEnum componentType)
        {
            switch (componentType)
            {
                case Accessor.ComponentTypeEnum.BYTE:
                case Accessor.ComponentTypeEnum.UNSIGNED_BYTE:
                    return 1;
                case Accessor.ComponentTypeEnum.SHORT:
                case Accessor.ComponentTypeEnum.UNSIGNED_SHORT:
                    return 2;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// Gets the layout of an element. glTF starts each matrix column on a 4-byte boundary, so
        /// the columns of 1- and 2-byte matrices (MAT2 of bytes, MAT3 of bytes or shorts) are
        /// followed by padding.
        /// </summary>
        /// <param name="componentType">The component type.</param>
        /// <param name="type">The accessor type.</param>
        /// <param name="componentsInABlock">The components of a padded column, or 0 without padding.</param>
        /// <param name="blockPadding">The padding bytes after each column.</param>
        /// <param name="size">The size in bytes of an element, padding included.</param>
        public static void GetFormatInfo(Accessor.ComponentTypeEnum componentType, Accessor.TypeEnum type, out int componentsInABlock, out int blockPadding, out int size)
        {
            int byteSize = GetByteSize(componentType);
            int componentCount = GetComponentCount(type);
            int columnSize = type == Accessor.TypeEnum.MAT2 ? 2 : type == Accessor.TypeEnum.MAT3 ? 3 : 0;

            componentsInABlock = 0;
            blockPadding = 0;
            if (columnSize > 0 && (columnSize * byteSize) % 4 != 0)
            {
                componentsInABlock = columnSize;
                blockPadding = 4 - ((columnSize * byteSize) % 4);
            }

            size = (componentCount * byteSize) + (componentsInABlock > 0 ? (componentCount / columnSize) * blockPadding : 0);
        }
    }
}
