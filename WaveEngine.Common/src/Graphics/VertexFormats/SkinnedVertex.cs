using System.Runtime.InteropServices;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics.VertexFormats
{
    /// <summary>
    /// Vertex of a skinned mesh moved by up to two joints: a position, a texture coordinate, the
    /// joint indices, the two joint weights and a normal: 44 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SkinnedVertex : IBasicVertex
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
        /// The texture coordinate.
        /// </summary>
        public Vector2 TexCoord;

        /// <summary>
        /// The indices of the joints.
        /// </summary>
        public Byte4 BlendIndices;

        /// <summary>
        /// The weights of the joints.
        /// </summary>
        public Vector2 BlendWeights;

        /// <summary>
        /// The normal.
        /// </summary>
        public Vector3 Normal;

        /// <summary>
        /// Initializes static members of the <see cref="SkinnedVertex"/> struct.
        /// </summary>
        static SkinnedVertex()
        {
            VertexFormat = new VertexBufferFormat(new VertexElementProperties[]
            {
                new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElementProperties(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElementProperties(20, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0),
                new VertexElementProperties(24, VertexElementFormat.Vector2, VertexElementUsage.BlendWeight, 0),
                new VertexElementProperties(32, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SkinnedVertex"/> struct.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="texCoord">The texture coordinate.</param>
        /// <param name="blendIndices">The indices of the joints.</param>
        /// <param name="blendWeights">The weights of the joints.</param>
        /// <param name="normal">The normal.</param>
        public SkinnedVertex(Vector3 position, Vector2 texCoord, Byte4 blendIndices, Vector2 blendWeights, Vector3 normal)
        {
            this.Position = position;
            this.TexCoord = texCoord;
            this.BlendIndices = blendIndices;
            this.BlendWeights = blendWeights;
            this.Normal = normal;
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
