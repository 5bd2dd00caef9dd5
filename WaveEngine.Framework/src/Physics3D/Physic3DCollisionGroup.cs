using System.Runtime.Serialization;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Describe a collision group.
    /// </summary>
    [DataContract]
    public class Physic3DCollisionGroup
    {
        /// <summary>
        /// Stores the defaul group.
        /// </summary>
        private static Physic3DCollisionGroup defaultGroup;

        /// <summary>
        /// Gets the default collision group. This group is a special group that is in collision with all other collison groups.
        /// </summary>
        /// <value>The defaul collision group.</value>
        public static Physic3DCollisionGroup DefaulCollisionGroup
        {
            get
            {
                // Created lazily once and shared; it wraps the physics library's default group
                // instead of a new one.
                if (defaultGroup == null)
                {
                    defaultGroup = new Physic3DCollisionGroup(Collision3DGroup.DefaulCollisionGroup);
                }

                return defaultGroup;
            }
        }

        /// <summary>
        /// The internal collision 3D group.
        /// </summary>
        internal Collision3DGroup InternalGroup;

        /// <summary>
        /// Initializes a new instance of the <see cref="Physic3DCollisionGroup"/> class.
        /// </summary>
        public Physic3DCollisionGroup()
        {
            // A fresh internal group is created per instance, unlike the default group, which
            // reuses the existing one.
            this.InternalGroup = new Collision3DGroup();

            // Define auto collision with the group and with the defaul group.
            this.DefineCollisionWith(this);
            this.DefineCollisionWith(DefaulCollisionGroup);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Physic3DCollisionGroup"/> class.
        /// </summary>
        /// <param name="initialGroup">The initial group.</param>
        private Physic3DCollisionGroup(Collision3DGroup initialGroup)
        {
            // Used only for the default group, which skips the self and default collision setup
            // done by the public constructor.
            this.InternalGroup = initialGroup;
        }

        /// <summary>
        /// Ignores the collision with other group.
        /// </summary>
        /// <param name="ignoreGroup">The group to ignore.</param>
        public void IgnoreCollisionWith(Physic3DCollisionGroup ignoreGroup)
        {
            // Null groups or groups without an internal group are ignored without an error.
            if (this.InternalGroup != null && ignoreGroup != null && ignoreGroup.InternalGroup != null)
            {
                this.InternalGroup.IgnoreCollisionWith(ignoreGroup.InternalGroup);
            }
        }

        /// <summary>
        /// Defines the collision with other group.
        /// </summary>
        /// <param name="collisionGroup">The group to define collision.</param>
        public void DefineCollisionWith(Physic3DCollisionGroup collisionGroup)
        {
            if (this.InternalGroup != null && collisionGroup != null && collisionGroup.InternalGroup != null)
            {
                this.InternalGroup.DefineCollisionWith(collisionGroup.InternalGroup);
            }
        }
    }
}
