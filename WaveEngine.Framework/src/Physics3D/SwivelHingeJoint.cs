/*
 * Joins the rigid body found on EntityA to the one on the connected entity (EntityB) with a swivel
 * hinge joint at a given anchor and hinge axis. The constructor only stores these values, and
 * Initialize later builds the joint through the simulation.
 */
namespace WaveEngine.Framework.Physics3D
{
    using System;
    using WaveEngine.Common.Math;
    using WaveEngine.Physics;

    public class SwivelHingeJoint : Joint3D
    {
        private Vector3 anchor;

        private Vector3 hingeAxis;

        public SwivelHingeJoint(Entity connectedEntity, Vector3 anchor, Vector3 hingeAxis)
        {
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
            this.anchor = anchor;
            this.hingeAxis = hingeAxis;
        }

        public override void Initialize(Simulation3D simulation3D)
        {
            var physicObject0 = this.EntityA.FindComponent<RigidBody3D>(true);
            var physicObject1 = this.EntityB.FindComponent<RigidBody3D>(true);

            // If either entity has no RigidBody3D, no joint is made and base initialization is
            // skipped.
            if (physicObject0 != null && physicObject1 != null)
            {
                this.physicsJoint3D = simulation3D.CreateSwivelHingeJoint(physicObject0.PhysicsBody, physicObject1.PhysicsBody, this.anchor, this.hingeAxis);
                base.Initialize(simulation3D);
            }
        }
    }
}
