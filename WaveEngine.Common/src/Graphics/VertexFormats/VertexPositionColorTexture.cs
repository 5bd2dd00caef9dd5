using System.Runtime.InteropServices;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics.VertexFormats
{
    /// <summary>
    /// Vertex with a position, a color and a texture coordinate: 24 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionColorTexture : IBasicVertex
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
        /// Initializes static members of the <see cref="VertexPositionColorTexture"/> struct.
        /// </summary>
        static VertexPositionColorTexture()
        {
            VertexFormat = new VertexBufferFormat(new VertexElementProperties[]
            {
                new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElementProperties(12, VertexElementFormat.Color, VertexElementUsage.Color, 0),
                new VertexElementProperties(16, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VertexPositionColorTexture"/> struct.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="color">The color.</param>
        /// <param name="texCoord">The texture coordinate.</param>
        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 texCoord)
        {
            this.Position = position;
            this.Color = color;
            this.TexCoord = texCoord;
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
