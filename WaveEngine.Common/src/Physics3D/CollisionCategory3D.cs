using System;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// Collision categories of a 3D body, one bit each; a body collides with the categories in
    /// its mask.
    /// </summary>
    [Flags]
    public enum CollisionCategory3D
    {
        Cat1 = 1 << 0,
        Cat2 = 1 << 1,
        Cat3 = 1 << 2,
        Cat4 = 1 << 3,
        Cat5 = 1 << 4,
        Cat6 = 1 << 5,
        Cat7 = 1 << 6,
        Cat8 = 1 << 7,
        Cat9 = 1 << 8,
        Cat10 = 1 << 9,
        Cat11 = 1 << 10,
        Cat12 = 1 << 11,
        Cat13 = 1 << 12,
        Cat14 = 1 << 13,
        Cat15 = 1 << 14,
        Cat16 = 1 << 15,

        /// <summary>
        /// Every category: the sixteen bits of the physics engine's collision filter.
        /// </summary>
        All = 0xFFFF,
    }
}
