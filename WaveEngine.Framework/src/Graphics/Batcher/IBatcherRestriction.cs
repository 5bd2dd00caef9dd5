using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics.Batcher
{
    /// <summary>
    /// A restriction on mesh batching.
    /// </summary>
    internal interface IBatcherRestriction
    {
        /// <summary>
        /// Determines whether the mesh can be batched.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="staticEntity">Whether the entity is static.</param>
        /// <returns><c>true</c> if the mesh can be batched.</returns>
        bool CanPerformBatch(Mesh mesh, bool staticEntity);
    }
}
