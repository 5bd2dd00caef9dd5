using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics.Batcher
{
    /// <summary>
    /// Lets the meshes of static entities be batched: their merged geometry is kept from frame
    /// to frame while the same meshes are drawn.
    /// </summary>
    internal class StaticBatcherRestriction : IBatcherRestriction
    {
        /// <summary>
        /// Determines whether the mesh can be batched: a static, non-skinned triangle list that
        /// allows batching, whose vertices are all within reach of 16-bit indices.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="staticEntity">Whether the entity is static.</param>
        /// <returns><c>true</c> if the mesh can be batched.</returns>
        public bool CanPerformBatch(Mesh mesh, bool staticEntity)
        {
            return staticEntity
                && !mesh.DisableBatch
                && mesh.MeshType == MeshType.StaticMesh
                && mesh.PrimitiveType == PrimitiveType.TriangleList
                && mesh.VertexOffset + mesh.NumVertices <= ushort.MaxValue + 1;
        }
    }
}
