#region Using Statements
using System;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;
#endregion

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// The Prismatic Joint represents a prismatic joint within the physics system.
    /// </summary>
    public class PrismaticJoint : Joint3D
    {
        private Vector3 lineAnchor;
        private Vector3 lineDirection;
        private Vector3 pointAnchor;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrismaticJoint" /> class with the specified parameters.
        /// </summary>
        /// <param name="connectedEntity">The second entity that make the joint.</param>
        /// <param name="lineAnchor">The start point of the slider line.</param>
        /// <param name="lineDirection">The Direction of the line to slide along.</param>
        /// <param name="pointAnchor">The point to attach along the line (relative to entity B).</param>
        public PrismaticJoint(Entity connectedEntity, Vector3 lineAnchor, Vector3 lineDirection, Vector3 pointAnchor)
        {
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            // Anchors and direction are only stored here; they are used when Initialize creates
            // the joint.
            this.EntityB = connectedEntity;
            this.lineAnchor = lineAnchor;
            this.lineDirection = lineDirection;
            this.pointAnchor = pointAnchor;
        }

        /// <summary>
        /// Initializes the specified simulation3D.
        /// </summary>
        /// <param name="simulation3D">The simulation3D.</param>
        public override void Initialize(Simulation3D simulation3D)
        {
            RigidBody3D rigidbody3DA = this.EntityA.FindComponent<RigidBody3D>(true);
            RigidBody3D rigidbody3DB = this.EntityB.FindComponent<RigidBody3D>(true);

            // Both entities need a RigidBody3D; otherwise the joint and base initialization are
            // skipped.
            if (rigidbody3DA != null && rigidbody3DB != null)
            {
                this.physicsJoint3D = simulation3D.CreatePrismaticJoint(rigidbody3DA.PhysicsBody, rigidbody3DB.PhysicsBody, this.lineAnchor, this.lineDirection, this.pointAnchor);
                base.Initialize(simulation3D);
            }
        }
    }
}
