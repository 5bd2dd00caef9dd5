using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Math;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Point To Point constraint.
    /// </summary>
    [DataContract]
    public class BallSocketJoint : Joint3D
    {
        /// <summary>
        /// The anchor.
        /// </summary>
        private Vector3? anchor;

        /// <summary>
        /// Initializes a new instance of the <see cref="BallSocketJoint" /> class.
        /// </summary>
        /// <param name="connectedEntity">The connectedEntity.</param>
        /// <param name="anchor">Point anchor in world coordinates. If empty, the axis provided will be used rather than the anchor position.</param>
        public BallSocketJoint(Entity connectedEntity, Vector3? anchor)
        {
            // A joint needs a second entity, so a null one fails at construction.
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
            this.anchor = anchor;
        }

        /// <summary>
        /// Initialize the joint3D with the specified simulation.
        /// </summary>
        /// <param name="simulation3D">The simulation.</param>
        public override void Initialize(Simulation3D simulation3D)
        {
            RigidBody3D rigidbody3D1 = this.EntityA.FindComponent<RigidBody3D>(true);
            RigidBody3D rigidbody3D2 = this.EntityB.FindComponent<RigidBody3D>(true);
            // If either entity lacks a rigid body, no joint is created and the base Initialize is
            // skipped.
            if (rigidbody3D1 != null && rigidbody3D2 != null)
            {
                // A null anchor is passed on as is, and the simulation decides how to place the
                // joint.
                this.physicsJoint3D = simulation3D.CreateBallSocketJoint(rigidbody3D1.PhysicsBody, rigidbody3D2.PhysicsBody, this.anchor);
                base.Initialize(simulation3D);
            }
        }
    }
}
