namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// Settings of a collider created on a rigid body; the defaults are the physics engine's.
    /// </summary>
    public class ColliderDef2D
    {
        public IColliderShape2D Shape;

        public object UserData;

        /// <summary>
        /// The friction coefficient, usually in the range [0,1].
        /// </summary>
        public float Friction = 0.2f;

        /// <summary>
        /// The restitution (elasticity), usually in the range [0,1].
        /// </summary>
        public float Restitution;

        /// <summary>
        /// The density, usually in kg/m^2.
        /// </summary>
        public float Density;

        /// <summary>
        /// A sensor collects contacts without producing a collision response.
        /// </summary>
        public bool IsSensor;
    }
}
