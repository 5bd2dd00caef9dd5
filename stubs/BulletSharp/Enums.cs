// Stand-in for the BulletSharp binding's enumerations that WaveEngine.Bullet uses
// (CollisionFlags, RigidBodyFlags, ActivationState, DebugDrawModes, PhyScalarType and the
// constraint flag types), with the bit values of the Bullet engine.
using System;

namespace BulletSharp
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        KinematicObject = 2,
        NoContactResponse = 4,
        CharacterObject = 16,
        DisableVisualizeObject = 32,
    }

    [Flags]
    public enum RigidBodyFlags
    {
        None = 0,
        DisableWorldGravity = 1,
    }

    /// <summary>
    /// Activation of a collision object; the other Bullet values the stand-in uses are
    /// CollisionObject's internal constants.
    /// </summary>
    public enum ActivationState
    {
        ActiveTag = 1,
    }

    [Flags]
    public enum DebugDrawModes
    {
        None = 0,
        DrawWireframe = 1,
        DrawAabb = 2,
        DrawConstraints = 2048,
    }

    /// <summary>
    /// Element types of mesh vertex and index data.
    /// </summary>
    public enum PhyScalarType
    {
        PhyFloat = 0,
        PhyShort = 3,
    }

    /// <summary>
    /// Which solver parameters of a hinge were overridden; none can be set here.
    /// </summary>
    [Flags]
    public enum HingeFlags
    {
        None = 0,
    }

    /// <summary>
    /// Which solver parameters of a cone twist were overridden; none can be set here.
    /// </summary>
    [Flags]
    public enum ConeTwistFlags
    {
        None = 0,
    }

    /// <summary>
    /// Which solver parameters of a six degrees of freedom constraint were overridden; none can be
    /// set here.
    /// </summary>
    [Flags]
    public enum Generic6DofFlags
    {
        None = 0,
    }
}
