using System;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// Rigid body flags; the values are those of the physics engine's rigid body flags, which
    /// the back end casts to and from.
    /// </summary>
    [Flags]
    public enum RigidBody3DFlags
    {
        None = 0,
        DisableWorldGravity = 1,
        EnableGyroscopicForceExplicit = 2,
        EnableGyroscopicForceImplicitWorld = 4,
        EnableGyroscopicForceImplicitBody = 8,
    }
}
