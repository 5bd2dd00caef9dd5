using System.IO.Compression;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Static Mesh class.
    /// </summary>
    public class StaticMesh : Mesh
    {
        /// <summary>
        /// If true, this Static Mesh component has collision data.
        /// </summary>
        public bool HasCollision;

        /// <summary>
        /// The collision vertices.
        /// </summary>
        public Vector3[] CollisionVertices;

        /// <summary>
        /// The collision indices.
        /// </summary>
        public ushort[] CollisionIndices;

        /// <summary>
        /// Collision data is stored as given, with no copy and no check, so the caller keeps
        /// ownership of the arrays. HasCollision is not derived from them and may disagree with
        /// null or empty arrays.
        /// </summary>
        public StaticMesh(int vertexOffset, int numVertices, int startIndex, int primitiveCount, VertexBuffer vertexBuffer, IndexBuffer indexBuffer, bool hasCollisionData, Vector3[] collisionVertices, ushort[] collisionIndices, PrimitiveType primitiveType)
            : base(vertexOffset, numVertices, startIndex, primitiveCount, vertexBuffer, indexBuffer, primitiveType)
        {
            // Consumers should test this flag before reading CollisionVertices or
            // CollisionIndices.
            this.HasCollision = hasCollisionData;
            this.CollisionVertices = collisionVertices;
            // Ushort indices limit collision geometry to 65536 addressable vertices.
            this.CollisionIndices = collisionIndices;
        }
    }
}
