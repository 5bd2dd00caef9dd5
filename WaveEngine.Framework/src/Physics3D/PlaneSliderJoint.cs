#region Using Statements
using System;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;
#endregion

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// The PlaneSliderJoint 3D joint class implements a joint with freedom to slide on a 2D plane.
    /// </summary>
    public class PlaneSliderJoint : Joint3D
    {
        private Vector3 planeAnchor;
        private Vector3 planeNormal;
        private Vector3 xAxis;
        private Vector3 yAxis;
        private Vector3 pointAnchor;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaneSliderJoint" /> class with the specified parameters.
        /// </summary>
        /// <param name="connectedEntity">The second entity that make the joint.</param>
        /// <param name="planeAnchor">The plane's start point.</param>
        /// <param name="planeNormal">The plane's normal.</param>
        /// <param name="xAxis">The plane's first axis.</param>
        /// <param name="yAxis">The plane's second axis.</param>
        /// <param name="pointAnchor">The point to attach along the plane (relative to entity B).</param>
        public PlaneSliderJoint(Entity connectedEntity, Vector3 planeAnchor, Vector3 planeNormal, Vector3 xAxis, Vector3 yAxis, Vector3 pointAnchor)
        {
            // The null check runs before any field is set, so a built joint always has EntityB.
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
            this.planeAnchor = planeAnchor;
            this.planeNormal = planeNormal;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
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

            // All five vectors go to the simulation as given; if either rigid body is missing no
            // joint is created.
            if (rigidbody3DA != null && rigidbody3DB != null)
            {
                this.physicsJoint3D = simulation3D.CreatePlaneSliderJoint(rigidbody3DA.PhysicsBody, rigidbody3DB.PhysicsBody, this.planeAnchor, this.planeNormal, this.xAxis, this.yAxis, this.pointAnchor);
                base.Initialize(simulation3D);
            }
        }
    }
}
