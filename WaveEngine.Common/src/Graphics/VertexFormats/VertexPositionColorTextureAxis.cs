using System.Runtime.InteropServices;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics.VertexFormats
{
    /// <summary>
    /// Vertex of a line: a position, a color, a texture coordinate and the axis of the line, which
    /// the shader uses to face the line to the camera: 36 bytes. The axis is the second texture
    /// coordinate.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionColorTextureAxis : IBasicVertex
    {
        /// <summary>
        /// The vertex format.
        /// </summary>
        public static readonly VertexBufferFormat VertexFormat;

        /// <summary>
        /// The position.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The color.
        /// </summary>
        public Color Color;

        /// <summary>
        /// The texture coordinate.
        /// </summary>
        public Vector2 TexCoord;

        /// <summary>
        /// The axis of the line.
        /// </summary>
        public Vector3 Axis;

        /// <summary>
        /// Initializes static members of the <see cref="VertexPositionColorTextureAxis"/> struct.
        /// </summary>
        static VertexPositionColorTextureAxis()
        {
            VertexFormat = new VertexBufferFormat(new VertexElementProperties[]
            {
                new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElementProperties(12, VertexElementFormat.Color, VertexElementUsage.Color, 0),
                new VertexElementProperties(16, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElementProperties(24, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, 1),
            });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VertexPositionColorTextureAxis"/> struct.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="color">The color.</param>
        /// <param name="texCoord">The texture coordinate.</param>
        /// <param name="axis">The axis of the line.</param>
        public VertexPositionColorTextureAxis(Vector3 position, Color color, Vector2 texCoord, Vector3 axis)
        {
            this.Position = position;
            this.Color = color;
            this.TexCoord = texCoord;
            this.Axis = axis;
        }

        /// <summary>
        /// Gets the vertex format.
        /// </summary>
        VertexBufferFormat IBasicVertex.VertexFormat
        {
            get
            {
                return VertexFormat;
            }
        }
    }
}
