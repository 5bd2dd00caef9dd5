using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics.Batcher
{
    /// <summary>
    /// Lets the small meshes of moving entities be batched: their geometry is merged again on
    /// each frame, so only meshes up to a size are worth it.
    /// </summary>
    internal class DynamicBatcherRestriction : IBatcherRestriction
    {
        /// <summary>
        /// Gets or sets the largest vertex data of a mesh, in bytes, that can be batched.
        /// </summary>
        public int VertexBufferLimit { get; set; }

        /// <summary>
        /// Determines whether the mesh can be batched: a non-static, non-skinned triangle list
        /// that allows batching and whose vertex data is within the limit.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="staticEntity">Whether the entity is static.</param>
        /// <returns><c>true</c> if the mesh can be batched.</returns>
        public bool CanPerformBatch(Mesh mesh, bool staticEntity)
        {
            return !staticEntity
                && !mesh.DisableBatch
                && mesh.MeshType == MeshType.StaticMesh
                && mesh.PrimitiveType == PrimitiveType.TriangleList
                && (mesh.VertexOffset + mesh.NumVertices) * mesh.VertexBuffer.VertexBufferFormat.Stride <= this.VertexBufferLimit;
        }
    }
}
