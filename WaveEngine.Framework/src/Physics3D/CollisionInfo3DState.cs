namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// The state of a collision between two bodies in the last contact pass.
    /// </summary>
    public enum CollisionInfo3DState
    {
        /// <summary>
        /// The bodies began to touch in this pass.
        /// </summary>
        New,

        /// <summary>
        /// The bodies touched in the previous pass and still touch.
        /// </summary>
        Updated,

        /// <summary>
        /// The bodies no longer touch.
        /// </summary>
        Deleted,
    }
}
