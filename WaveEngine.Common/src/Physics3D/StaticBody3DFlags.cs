using System;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// Collision object flags; the values are those of the physics engine's collision flags,
    /// which the back end casts to.
    /// </summary>
    [Flags]
    public enum StaticBody3DFlags
    {
        None = 0,
        StaticObject = 1,
        KinematicObject = 2,
        NoContactResponse = 4,
        CustomMaterialCallback = 8,
        CharacterObject = 16,
        DisableVisualizeObject = 32,
        DisableSpuCollisionProcessing = 64,
    }
}
