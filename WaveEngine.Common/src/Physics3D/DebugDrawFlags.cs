using System;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// What the 3D debug drawing shows; the values are those of the physics engine's debug draw
    /// modes.
    /// </summary>
    [Flags]
    public enum DebugDrawFlags
    {
        DrawWireframe = 1,
        DrawAabb = 2,
        DrawFeaturesText = 4,
        DrawContactPoints = 8,
        DrawText = 64,
        DrawConstraints = 2048,
        DrawConstraintLimits = 4096,
    }
}
