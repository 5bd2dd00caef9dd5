using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// The result of a ray cast or a sweep test.
    /// </summary>
    public struct HitResult3D
    {
        /// <summary>
        /// Whether something was hit; the other fields are meaningful only then.
        /// </summary>
        public bool Succeeded;

        /// <summary>
        /// The body hit.
        /// </summary>
        public IPhysicBody3D PhysicBody;

        /// <summary>
        /// The collider of the body that was hit.
        /// </summary>
        public IColliderShape3D Collider;

        /// <summary>
        /// Fraction along the ray or sweep: 0 at the start, 1 at the end.
        /// </summary>
        public float HitFraction;

        /// <summary>
        /// The hit point.
        /// </summary>
        public Vector3 Point;

        /// <summary>
        /// The surface normal at the hit point.
        /// </summary>
        public Vector3 Normal;
    }
}
