using System;

namespace WaveEngine.Framework
{
    /// <summary>
    /// Behavior families.
    /// </summary>
    [Flags]
    public enum FamilyType
    {
        /// <summary>
        /// Default behaviors.
        /// </summary>
        DefaultBehavior = 1,

        /// <summary>
        /// Priority behaviors.
        /// </summary>
        PriorityBehavior = 2,

        /// <summary>
        /// Physics behaviors.
        /// </summary>
        PhysicsBehavior = 4,

        /// <summary>
        /// All behaviors.
        /// </summary>
        AllBehaviors = DefaultBehavior | PriorityBehavior | PhysicsBehavior,
    }
}
