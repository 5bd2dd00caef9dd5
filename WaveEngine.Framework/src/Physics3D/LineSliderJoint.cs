#region Using Statements
using System;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;
#endregion

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// The Line Slider Joint takes two rigid bodies and represents a slider joint within the physics system.
    /// </summary>
    /// <remarks>
    /// Identical to Prismatic except does not have x and y rotation DOFs.
    /// </remarks>
    public class LineSliderJoint : Joint3D
    {
        /// <summary>
        /// Motor settings are cached here and pushed to the physics joint when it is created.
        /// </summary>
        private Vector3 lineDirection;
        private Vector3 lineAnchor;
        private Vector3 pointAnchor;
        private bool isMotorEnabled;
        private float motorDamping;
        private float motorGoalDistance;
        private float motorStiffness;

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
                if (this.physicsJoint3D != null)
                {
                    this.physicsJoint3D.IsMotorEnabled = value;
                }
            }
        }

        /// <summary>
        /// Defaults to float.MaxValue, leaving the motor force unbounded unless set.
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
        /// Gets or sets the motor's goal distance.
        /// </summary>
        /// <value>The motor's goal distance.</value>
        public float MotorGoalDistance
        {
            get
            {
                return this.motorGoalDistance;
            }

            set
            {
                // The goal distance is passed to the physics joint as its servo goal.
                this.motorGoalDistance = value;
                if (this.physicsJoint3D != null)
                {
                    this.physicsJoint3D.MotorServoGoal = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor's stiffness.
        /// </summary>
        /// <value>The motor's stiffness.</value>
        public float MotorStiffness
        {
            get
            {
                return this.motorStiffness;
            }

            set
            {
                this.motorStiffness = value;
                if (this.physicsJoint3D != null)
                {
                    this.physicsJoint3D.MotorStiffness = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineSliderJoint" /> class with the specified parameters.
        /// </summary>
        /// <param name="connectedEntity">The second entity that make the joint.</param>
        /// <param name="lineAnchor">The start point of the slider line.</param>
        /// <param name="lineDirection">The Direction of the line to slide along.</param>
        /// <param name="pointAnchor">The point to attach along the line (relative to entity B).</param>
        public LineSliderJoint(Entity connectedEntity, Vector3 lineAnchor, Vector3 lineDirection, Vector3 pointAnchor)
        {
            if (connectedEntity == null)
            {
                throw new ArgumentNullException("ConnectedEntity cannot be null.");
            }

            this.EntityB = connectedEntity;
            this.lineDirection = lineDirection;
            this.lineAnchor = lineAnchor;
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

            // If either entity lacks a RigidBody3D the joint is never created and base
            // initialization does not run.
            if (rigidbody3DA != null && rigidbody3DB != null)
            {
                this.physicsJoint3D = simulation3D.CreateLineSliderJoint(rigidbody3DA.PhysicsBody, rigidbody3DB.PhysicsBody, this.lineAnchor, this.lineDirection, this.pointAnchor);

                // Replays every motor setting made before the joint existed, including the servo
                // goal from MotorGoalDistance.
                this.physicsJoint3D.IsMotorEnabled = this.isMotorEnabled;
                this.physicsJoint3D.MotorDamping = this.motorDamping;
                this.physicsJoint3D.MotorServoGoal = this.motorGoalDistance;
                this.physicsJoint3D.MotorMaxForce = this.motorMaxForce;
                this.physicsJoint3D.MotorStiffness = this.motorStiffness;


                base.Initialize(simulation3D);
            }
        }
    }
}
