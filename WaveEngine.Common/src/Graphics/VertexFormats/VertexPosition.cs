using System.Runtime.InteropServices;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics.VertexFormats
{
    /// <summary>
    /// Vertex with a position only: 12 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPosition : IBasicVertex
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
        /// Initializes static members of the <see cref="VertexPosition"/> struct.
        /// </summary>
        static VertexPosition()
        {
            VertexFormat = new VertexBufferFormat(new VertexElementProperties[]
            {
                new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VertexPosition"/> struct.
        /// </summary>
        /// <param name="position">The position.</param>
        public VertexPosition(Vector3 position)
        {
            this.Position = position;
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
