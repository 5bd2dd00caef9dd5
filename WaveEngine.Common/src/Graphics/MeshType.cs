namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Kind of a mesh, written first in the mesh data.
    /// </summary>
    public enum MeshType
    {
        /// <summary>
        /// A <see cref="Mesh"/> whose vertices do not move.
        /// </summary>
        StaticMesh = 0,

        /// <summary>
        /// A <see cref="SkinnedMesh"/>, moved by joints and morph targets.
        /// </summary>
        SkinnedMesh = 1,
    }
}
