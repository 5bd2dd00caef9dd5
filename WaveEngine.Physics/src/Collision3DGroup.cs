using BEPUphysics.CollisionRuleManagement;

namespace WaveEngine.Physics
{
    /// <summary>
    /// Collision group
    /// </summary>
    public class Collision3DGroup
    {
        private static Collision3DGroup defaultGroup;
        private CollisionGroup physicGroup;

        /// <summary>
        /// Default the collision3 DCollision group.
        /// </summary>
        /// <value>
        /// The default the collision3 DCollision group.
        /// </value>
        public static Collision3DGroup DefaulCollisionGroup
        {
            get
            {
                // Created on first read and then shared by every body that is not given another
                // group; the check is not locked, so the first access should happen on one thread.
                if (defaultGroup == null)
                {
                    defaultGroup = new Collision3DGroup();
                }

                return defaultGroup;
            }
        }

        /// <summary>
        /// Gets the physic group.
        /// </summary>
        /// <value>
        /// The physic group.
        /// </value>
        public CollisionGroup PhysicGroup
        {
            get { return this.physicGroup; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Collision3DGroup"/> class.
        /// </summary>
        public Collision3DGroup()
        {
            this.physicGroup = new CollisionGroup();
        }

        /// <summary>
        /// Ignores the collision with.
        /// </summary>
        /// <param name="ignoreGroup">The ignore group.</param>
        public void IgnoreCollisionWith(Collision3DGroup ignoreGroup)
        {
            if (this.physicGroup != null && ignoreGroup != null && ignoreGroup.physicGroup != null)
            {
                // Any existing rule for the pair is removed first so the new rule replaces it
                // rather than being added beside it.
                CollisionGroup.RemoveCollisionRule(this.physicGroup, ignoreGroup.physicGroup);
                // NoBroadPhase makes the two groups never form pairs, so bodies in them pass
                // through each other and raise no contact events.
                CollisionGroup.DefineCollisionRule(this.physicGroup, ignoreGroup.physicGroup, CollisionRule.NoBroadPhase);
            }
        }

        /// <summary>
        /// Defines the collision with.
        /// </summary>
        /// <param name="collideGroup">The collide group.</param>
        public void DefineCollisionWith(Collision3DGroup collideGroup)
        {
            if (this.physicGroup != null && collideGroup != null && collideGroup.physicGroup != null)
            {
                CollisionGroup.RemoveCollisionRule(this.physicGroup, collideGroup.physicGroup);
                // Normal restores ordinary collision between the two groups after an earlier
                // IgnoreCollisionWith.
                CollisionGroup.DefineCollisionRule(this.physicGroup, collideGroup.physicGroup, CollisionRule.Normal);
            }
        }
    }
}
