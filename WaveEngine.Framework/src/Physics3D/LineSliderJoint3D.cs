using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Line Slider Joint class.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class LineSliderJoint3D : PairEntityJoint3D
    {
        /// <summary>
        /// The lineDirection
        /// </summary>
        [DataMember]
        private Vector3 lineDirection;

        /// <summary>
        /// The line anchor
        /// </summary>
        [DataMember]
        private Vector3 lineAnchor;

        /// <summary>
        /// The point anchor
        /// </summary>
        [DataMember]
        private Vector3 pointAnchor;

        /// <summary>
        /// The motor damping.
        /// </summary>
        [DataMember]
        private float motorDamping;

        /// <summary>
        /// The motor goal distance.
        /// </summary>
        [DataMember]
        private float motorGoalDistance;

        /// <summary>
        /// The motor stiffness.
        /// </summary>
        [DataMember]
        private float motorStiffness;

        /// <summary>
        /// Gets or sets the line direction.
        /// </summary>
        /// <value>The direction.</value>
        public Vector3 LineDirection
        {
            get
            {
                return this.lineDirection;
            }

            set
            {
                this.lineDirection = value;
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// Gets or sets the line anchor.
        /// </summary>
        /// <value>The line anchor.</value>
        public Vector3 LineAnchor
        {
            get
            {
                return this.lineAnchor;
            }

            set
            {
                this.lineAnchor = value;
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// Gets or sets the point anchor.
        /// </summary>
        /// <value>The point anchor.</value>
        public Vector3 PointAnchor
        {
            get
            {
                return this.pointAnchor;
            }

            set
            {
                this.pointAnchor = value;
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is motor enabled].
        /// </summary>
        /// <value><c>true</c> if [is motor enabled]; otherwise, <c>false</c>.</value>
        public bool IsMotorEnabled
        {
            get
            {
                return this.isMotorEnabled;
            }

            set
            {
                this.isMotorEnabled = value;
                // Motor settings are pushed to the live physics joint when it exists; otherwise
                // they are kept and applied in Initialize.
                if (this.physicsJoint3D != null)
                {
                    this.physicsJoint3D.IsMotorEnabled = value;
                }
            }
        }

        /// <summary>
        /// The motor isEnabled
        /// </summary>
        [DataMember]
        private bool isMotorEnabled = false;

        /// <summary>
        /// The motor max force
        /// </summary>
        [DataMember]
        private float motorMaxForce = float.MaxValue;

        /// <summary>
        /// Gets or sets the motor max force.
        /// </summary>
        /// <value>The motor max force.</value>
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
        /// Gets or sets the motor damping.
        /// </summary>
        /// <value>The motor damping.</value>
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
        /// Gets or sets the motor goal distance.
        /// </summary>
        /// <value>The motor goal distance.</value>
        public float MotorGoalDistance
        {
            get
            {
                return this.motorGoalDistance;
            }

            set
            {
                this.motorGoalDistance = value;
                if (this.physicsJoint3D != null)
                {
                    // The goal distance maps to the physics joint's servo goal.
                    this.physicsJoint3D.MotorServoGoal = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the motor stiffness.
        /// </summary>
        /// <value>The motor stiffness.</value>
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
        /// Initializes a new instance of the <see cref="LineSliderJoint3D" /> class.
        /// </summary>
        public LineSliderJoint3D()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineSliderJoint3D" /> class.
        /// </summary>
        /// <param name="connectedEntity">The connected entity.</param>
        /// <param name="lineAnchor">The line anchor.</param>
        /// <param name="lineDirection">The line direction.</param>
        /// <param name="pointAnchor">The point anchor.</param>
        public LineSliderJoint3D(Entity connectedEntity, Vector3 lineAnchor, Vector3 lineDirection, Vector3 pointAnchor)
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
        /// The joint's default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            // The line direction defaults to the Y axis.
            this.lineDirection = Vector3.UnitY;
        }

        /// <summary>
        /// Initialize the constraint.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            if (this.entityARigidBody != null && this.entityBRigidBody != null)
            {
                this.physicsJoint3D = this.simulation3D.CreateLineSliderJoint(this.entityARigidBody.PhysicsBody, this.entityBRigidBody.PhysicsBody, this.lineAnchor, this.lineDirection, this.pointAnchor);
                // Motor values are reapplied after every creation because RefreshJoint builds a
                // new physics joint that starts without them.
                this.physicsJoint3D.IsMotorEnabled = this.isMotorEnabled;
                this.physicsJoint3D.MotorDamping = this.motorDamping;
                this.physicsJoint3D.MotorServoGoal = this.motorGoalDistance;
                this.physicsJoint3D.MotorMaxForce = this.motorMaxForce;
                this.physicsJoint3D.MotorStiffness = this.motorStiffness;
            }
        }
    }
}
