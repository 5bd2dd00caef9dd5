#region Using Statements
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;
#endregion

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// A spring that connects an arbitrary world position to a point on a rigid body.
    /// </summary>
    public class MotorizedGrabSpring3D : Joint3D
    {
        /// <summary>
        /// Holds the body-relative anchor until the spring exists; later sets change the grab
        /// location.
        /// </summary>
        private Vector3 anchor;

        /// <summary>
        /// Sets the grab point.
        /// </summary>
        /// <value>The grab point.</value>
        public Vector3 WorldAnchor
        {
            // Write-only; before Initialize the value is only stored and is later used as the
            // spring's anchor.
            set
            {
                this.anchor = value;
                if (this.physicsJoint3D != null)
                {
                    this.physicsJoint3D.GrabLocation = this.anchor;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MotorizedGrabSpring3D" /> class with the specified parameters.
        /// </summary>
        /// <param name="anchor">The grabbed body anchor, relative to the grabbed body.</param>
        public MotorizedGrabSpring3D(Vector3 anchor)
        {
            this.anchor = anchor;
        }

        /// <summary>
        /// Initializes the specified simulation3D.
        /// </summary>
        /// <param name="simulation3D">The simulation3D.</param>
        public override void Initialize(Simulation3D simulation3D)
        {
            // Only EntityA is used; the spring pulls that body toward a world position, not toward
            // a second entity.
            RigidBody3D rigidbody3D = this.EntityA.FindComponent<RigidBody3D>(true);

            // Without a RigidBody3D on EntityA the spring is not created and base initialization
            // is skipped.
            if (rigidbody3D != null)
            {
                this.physicsJoint3D = simulation3D.CreateMotorizedGrabSpring(rigidbody3D.PhysicsBody, this.anchor);

                base.Initialize(simulation3D);
            }
        }
    }
}
