#region Using Statements
using System;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;
#endregion

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// The Hinge Joint permits you to create a hinge between one body and another.
    /// </summary>
    public class HingeJoint : Joint3D
    {
        /// <summary>
        /// Motor settings are kept here so values set before Initialize are applied once the
        /// physics joint exists.
        /// </summary>
        private Vector3 anchor;
        private Vector3 freeAxis;
        private bool isMotorEnabled;
        private float motorVelocity;
        private float motorDamping;

        /// <summary>
        /// Gets or sets a value indicating whether the motor is enable.
        /// </summary>
        /// <value>Value indicating whether the motor is enable.</value>
        public bool IsMotorEnabled
        {
            get
            {
                return this.isMotorEnabled;
            }

            set
            {
                this.isMotorEnabled = value;
                // Before Initialize the value is only stored; Initialize pushes it to the physics
                // joint.
                if (this.physicsJoint3D != null)
                {
                    this.physicsJoint3D.IsMotorEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor's velocity.
        /// </summary>
        /// <value>The motor's velocity.</value>
        public float MotorVelocity
        {
            get
            {
                return this.motorVelocity;
            }

            set
            {
                this.motorVelocity = value;
                if (this.physicsJoint3D != null)
                {
                    this.physicsJoint3D.MotorVelocity = value;
                }
            }
        }

        /// <summary>
        /// Defaults to float.MaxValue, so the motor force is unbounded unless a limit is set.
        /// </summary>
        private float motorMaxForce = float.MaxValue;

        /// <summary>
        /// Gets or sets motor's max force.
        /// </summary>
        /// <value>The motor's max force.</value>
        public float MotorMaxForce
        {
            get
            {
                return this.motorMaxForce;
            }

            set
            {
                this.motorMaxForce = value;
                if (this.physicsJoint3D != null)
                {
                    this.physicsJoint3D.MotorMaxForce = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor's damping.
        /// </summary>
        /// <value>The motor's damping.</value>
        public float MotorDamping
        {
            get
            {
                return this.motorDamping;
            }

            set
            {
                this.motorDamping = value;
                if (this.physicsJoint3D != null)
                {
                    this.physicsJoint3D.MotorDamping = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HingeJoint" /> class with the specified parameters.
        /// </summary>
        /// <param name="connectedEntity">The second entity that make the joint.</param>
        /// <param name="anchor">The Hinge Joint's anchor position.</param>
        /// <param name="freeAxis">The Hinge Joint's free motion axis.</param>
        public HingeJoint(Entity connectedEntity, Vector3 anchor, Vector3 freeAxis)
        {
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
            this.anchor = anchor;
            this.freeAxis = freeAxis;
        }

        /// <summary>
        /// Initializes the specified simulation3D.
        /// </summary>
        /// <param name="simulation3D">The simulation3D.</param>
        public override void Initialize(Simulation3D simulation3D)
        {
            RigidBody3D rigidbody3DA = this.EntityA.FindComponent<RigidBody3D>(true);
            RigidBody3D rigidbody3DB = this.EntityB.FindComponent<RigidBody3D>(true);

            // Without both rigid bodies no joint is created and the stored motor settings stay
            // unapplied.
            if (rigidbody3DA != null && rigidbody3DB != null)
            {
                this.physicsJoint3D = simulation3D.CreateHingeJoint(rigidbody3DA.PhysicsBody, rigidbody3DB.PhysicsBody, this.anchor, this.freeAxis);

                // Copies values set before the joint existed; later changes go through the
                // property setters.
                this.physicsJoint3D.IsMotorEnabled = this.isMotorEnabled;
                this.physicsJoint3D.MotorDamping = this.motorDamping;
                this.physicsJoint3D.MotorMaxForce = this.motorMaxForce;
                this.physicsJoint3D.MotorVelocity = this.motorVelocity;


                base.Initialize(simulation3D);
            }
        }
    }
}
