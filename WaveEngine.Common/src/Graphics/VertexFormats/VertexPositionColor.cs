using System.Runtime.InteropServices;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics.VertexFormats
{
    /// <summary>
    /// Vertex with a position and a color: 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionColor : IBasicVertex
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
        /// Initializes static members of the <see cref="VertexPositionColor"/> struct.
        /// </summary>
        static VertexPositionColor()
        {
            VertexFormat = new VertexBufferFormat(new VertexElementProperties[]
            {
                new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElementProperties(12, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VertexPositionColor"/> struct.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="color">The color.</param>
        public VertexPositionColor(Vector3 position, Color color)
        {
            this.Position = position;
            this.Color = color;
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
