using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// One contact between ColliderA and ColliderB.
    /// </summary>
    public interface ICollisionInfo2D
    {
        bool IsEnabled { get; set; }

        /// <summary>
        /// Determines if the contact is touching
        /// </summary>
        bool IsTouching { get; }

        /// <summary>
        /// The setter overrides the contact friction; ResetFriction restores the mixed value.
        /// </summary>
        float Friction { get; set; }

        float Restitution { get; set; }

        float TangentSpeed { get; set; }

        ICollider2D ColliderA { get; }

        ICollider2D ColliderB { get; }

        /// <summary>
        /// The world contact points.
        /// </summary>
        Vector2[] Points { get; }

        /// <summary>
        /// Get the world manifold.
        /// </summary>
        Vector2 Normal { get; }

        /// <summary>
        /// Marks the contact so its filtering is evaluated again.
        /// </summary>
        void FlagForFiltering();

        void ResetFriction();

        void ResetRestitution();
    }
}
