using WaveEngine.Framework.Physics3D;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// Type RayCastResult 3D.
    /// </summary>
    public struct RayCastResult3D
    {
        /// <summary>
        /// The hit data.
        /// </summary>
        public RayHit3D HitData;

        /// <summary>
        /// The hit body.
        /// </summary>
        public RigidBody3D HitBody;

        /// <summary>
        /// Initializes a new instance of the <see cref="RayCastResult3D"/> struct.
        /// </summary>
        /// <param name="hitData">The hit data.</param>
        /// <param name="hitBody">The hit body.</param>
        public RayCastResult3D(RayHit3D hitData, RigidBody3D hitBody)
        {
            // Both fields are public and the struct has value semantics, so a copy taken from a
            // result is independent of later changes to the original.
            this.HitData = hitData;
            // HitBody is stored as given; a null body is not rejected here.
            this.HitBody = hitBody;
        }
    }
}
