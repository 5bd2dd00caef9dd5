#region Using Statements
using System;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;
#endregion

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// FixedJoint allows you to lock one body to another.
    /// </summary>
    public class FixedJoint : Joint3D
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedJoint" /> class with the specified parameters.
        /// </summary>
        /// <param name="connectedEntity">The second entity that make the joint.</param>
        public FixedJoint(Entity connectedEntity)
        {
            if (connectedEntity == null)
            {
                // Raised before EntityB is set, so a fixed joint always has a second entity.
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
        }

        /// <summary>
        /// Initializes the specified simulation3D.
        /// </summary>
        /// <param name="simulation3D">The simulation3D.</param>
        public override void Initialize(Simulation3D simulation3D)
        {
            // The joint is created only if both entities have a RigidBody3D; otherwise it stays
            // unset and base initialization is skipped.
            RigidBody3D rigidbody3DA = this.EntityA.FindComponent<RigidBody3D>(true);
            RigidBody3D rigidbody3DB = this.EntityB.FindComponent<RigidBody3D>(true);

            if (rigidbody3DA != null && rigidbody3DB != null)
            {
                this.physicsJoint3D = simulation3D.CreateFixedJoint(rigidbody3DA.PhysicsBody, rigidbody3DB.PhysicsBody);
                base.Initialize(simulation3D);
            }
        }
    }
}
