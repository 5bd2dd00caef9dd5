/*
 * Static helpers for the OpenGL adapter: a conditional error check, a cache of supported extension
 * names, and extension methods that map engine vertex formats and primitive types to OpenTK enums
 * and index counts. InitExtensionList must run, with a current GL context, before CheckGLExtension
 * can report anything but false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using OpenTK;
using OpenTK.Graphics.OpenGL;

using WaveEngine.Common.Graphics;
using PrimitiveType = WaveEngine.Common.Graphics.PrimitiveType;

namespace WaveEngine.OpenGL
{
    public static class GLHelpers
    {
        /// <summary>
        /// Lower-cased extension names reported by the driver, filled by InitExtensionList.
        /// </summary>
        private static Dictionary<string, bool> extensions = new Dictionary<string, bool>();

        private static ErrorCode lastError;

        /// <summary>
        /// Calls to this method are dropped at build time unless the CHECKERROR symbol is defined,
        /// so other builds skip the GetError query entirely.
        /// </summary>
        [Conditional("CHECKERROR")]
        public static void CheckError()
        {
            lastError = GL.GetError();

            if (lastError != ErrorCode.NoError)
            {
                throw new InvalidOperationException(lastError.ToString());
            }
        }

        public static bool CheckGLExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                throw new ArgumentException("extension");
            }

            bool extensionAvailable;

            // The lookup ignores case because both the stored names and the query are lower-cased;
            // unknown names give false.
            return extensions.TryGetValue(extension.ToLower(), out extensionAvailable) ? extensionAvailable : false;
        }

        /// <summary>
        /// Number of components per vertex attribute, e.g. Vector3 gives 3 and Color gives 4;
        /// unlisted formats throw.
        /// </summary>
        public static int AttributePointerSize(this VertexElementFormat format)
        {
            switch (format)
            {
                case VertexElementFormat.Color:
                    return 4;
                case VertexElementFormat.Byte4:
                    return 4;
                case VertexElementFormat.Vector2:
                    return 2;
                case VertexElementFormat.Vector3:
                    return 3;
                case VertexElementFormat.Vector4:
                    return 4;
                default:
                    throw new InvalidOperationException("format not yet implemented");
            }
        }

        /// <summary>
        /// Color and Byte4 are read as unsigned bytes, the vector formats as floats; this pairs
        /// with AttributePointerSize in the vertex attribute pointer call.
        /// </summary>
        public static VertexAttribPointerType AttributePointerVertexType(this VertexElementFormat format)
        {
            switch (format)
            {
                case VertexElementFormat.Color:
                    return VertexAttribPointerType.UnsignedByte;
                case VertexElementFormat.Byte4:
                    return VertexAttribPointerType.UnsignedByte;
                case VertexElementFormat.Vector2:
                case VertexElementFormat.Vector3:
                case VertexElementFormat.Vector4:
                    return VertexAttribPointerType.Float;
                default:
                    throw new InvalidOperationException("format not yet implemented");
            }
        }

        public static BeginMode PrimitiveDrawMode(this PrimitiveType type)
        {
            switch (type)
            {
                case PrimitiveType.LineList:
                    return BeginMode.Lines;
                case PrimitiveType.LineStrip:
                    return BeginMode.LineStrip;
                case PrimitiveType.PointList:
                    return BeginMode.Points;
                case PrimitiveType.TriangleList:
                    return BeginMode.Triangles;
                case PrimitiveType.TriangleStrip:
                    return BeginMode.TriangleStrip;
                // Unlisted primitive types fall back to triangles here, whereas IndexCount throws
                // for them.
                default:
                    return BeginMode.Triangles;
            }
        }

        /// <summary>
        /// Count of indices needed for a number of primitives, e.g. 4 triangles need 4 + 2 = 6 as a
        /// strip and 4 * 3 = 12 as a list; unlisted types throw.
        /// </summary>
        public static int IndexCount(this PrimitiveType type, int numPrimitives)
        {
            switch (type)
            {
                case PrimitiveType.LineList:
                    return numPrimitives * 2;
                case PrimitiveType.LineStrip:
                    return numPrimitives + 1;
                case PrimitiveType.TriangleList:
                    return numPrimitives * 3;
                case PrimitiveType.TriangleStrip:
                    return numPrimitives + 2;
                case PrimitiveType.PointList:
                    return numPrimitives;
            }

            throw new InvalidOperationException("Primitive type " + type.ToString() + " not supported.");
        }

        public static void InitExtensionList()
        {
            // The extension string is space separated; Add throws on a repeated name, so this must
            // run only once.
            string[] extensionsCSV = GL.GetString(StringName.Extensions).Split(' ');

            foreach (string extension in extensionsCSV)
            {
                extensions.Add(extension.ToLower(), true);
            }
        }
    }
}
