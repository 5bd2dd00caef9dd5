/*
 * Joins the rigid body found on EntityA to the one on the connected entity (EntityB) with a
 * universal joint at a given anchor. The constructor stores the entity and anchor, and Initialize
 * creates the joint through the simulation.
 */
namespace WaveEngine.Framework.Physics3D
{
    using System;
    using WaveEngine.Common.Math;
    using WaveEngine.Physics;

    public class UniversalJoint : Joint3D
    {
        private Vector3 anchor;

        public UniversalJoint(Entity connectedEntity, Vector3 anchor)
        {
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
            this.anchor = anchor;
        }

        public override void Initialize(Simulation3D simulation3D)
        {
            var physicObject0 = this.EntityA.FindComponent<RigidBody3D>(true);
            var physicObject1 = this.EntityB.FindComponent<RigidBody3D>(true);

            // Both bodies must be found; otherwise the joint stays uncreated and base
            // initialization does not run.
            if (physicObject0 != null && physicObject1 != null)
            {
                this.physicsJoint3D = simulation3D.CreateUniversalJoint(physicObject0.PhysicsBody, physicObject1.PhysicsBody, this.anchor);
                base.Initialize(simulation3D);
            }
        }
    }
}
