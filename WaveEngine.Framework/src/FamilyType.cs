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

        /// <summary>
        /// Editor helpers that follow or measure entities; updated with the default behaviors.
        /// </summary>
        Math = DefaultBehavior,

        /// <summary>
        /// Editor helpers that map the mouse onto render targets; updated with the default behaviors.
        /// </summary>
        Matrix = DefaultBehavior,

        /// <summary>
        /// Editor viewport cameras; updated with the default behaviors.
        /// </summary>
        Application = DefaultBehavior,
    }
}
