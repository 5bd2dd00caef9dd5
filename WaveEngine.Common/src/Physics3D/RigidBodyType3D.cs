namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// How a rigid body moves. RigidBodyDynamic and RigidBodyKinematic are the same values under
    /// the names the physics back end uses.
    /// </summary>
    public enum RigidBodyType3D
    {
        /// <summary>
        /// Moved by the simulation.
        /// </summary>
        Dynamic = 0,

        /// <summary>
        /// Moved by the engine through its transform; it pushes dynamic bodies but is not
        /// pushed.
        /// </summary>
        Kinematic = 1,

        RigidBodyDynamic = Dynamic,

        RigidBodyKinematic = Kinematic,
    }
}
