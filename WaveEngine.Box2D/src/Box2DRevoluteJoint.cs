namespace WaveEngine.Box2D
{
    using global::Box2D;
    using WaveEngine.Common.Physics2D;

    /// <summary>
    /// Wave Revolute Joint
    /// </summary>
    public class Box2DRevoluteJoint : Box2DJoint<b2RevoluteJoint, RevoluteJointDef2D, b2RevoluteJointDef>, IRevoluteJoint2D
    {
        /// <summary>
        /// Gets the reference angle.
        /// </summary>
        /// <value>
        /// The reference angle.
        /// </value>
        public float ReferenceAngle
        {
            get
            {
                // Read-only because it is only applied when the joint is created from the
                // definition.
                return this.def.ReferenceAngle;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable motor].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable motor]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableMotor
        {
            get
            {
                return this.def.MotorDef.EnableMotor;
            }

            set
            {
                this.def.MotorDef.EnableMotor = value;

                // The setting is always saved to the definition so a joint created later starts
                // with it; the live joint is updated only if it already exists.
                if (this.Joint != null)
                {
                    this.Joint.EnableMotor(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the speed of the motor.
        /// </summary>
        /// <value>
        /// The speed of the motor.
        /// </value>
        public float MotorSpeed
        {
            get
            {
                return this.def.MotorDef.MotorSpeed;
            }

            set
            {
                this.def.MotorDef.MotorSpeed = value;

                if (this.Joint != null)
                {
                    this.Joint.SetMotorSpeed(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum motor torque.
        /// </summary>
        /// <value>
        /// The maximum motor torque.
        /// </value>
        public float MaxMotorTorque
        {
            get
            {
                return this.def.MotorDef.MaxMotorTorque;
            }

            set
            {
                this.def.MotorDef.MaxMotorTorque = value;

                if (this.Joint != null)
                {
                    this.Joint.SetMaxMotorTorque(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable limits].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable limits]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableLimits
        {
            get
            {
                return this.def.AngleLimitDef.EnableLimits;
            }

            set
            {
                this.def.AngleLimitDef.EnableLimits = value;

                // Toggling limits on a live joint uses the stored angles, which SetLimits keeps
                // current.
                if (this.Joint != null)
                {
                    this.Joint.EnableLimit(value);
                }
            }
        }

        /// <summary>
        /// Gets the lower angle.
        /// </summary>
        /// <value>
        /// The lower angle.
        /// </value>
        public float LowerAngle
        {
            get
            {
                return this.def.AngleLimitDef.LowerAngle;
            }
        }

        /// <summary>
        /// Gets the upper angle.
        /// </summary>
        /// <value>
        /// The upper angle.
        /// </value>
        public float UpperAngle
        {
            get
            {
                return this.def.AngleLimitDef.UpperAngle;
            }
        }

        /// <summary>
        /// Gets the joint angle.
        /// </summary>
        /// <value>
        /// The joint angle.
        /// </value>
        public float JointAngle
        {
            get
            {
                // Without a created joint there is no angle to read, so 0 is returned rather than
                // an error.
                if (this.Joint != null)
                {
                    return this.Joint.GetJointAngle();
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the joint angle speed.
        /// </summary>
        /// <value>
        /// The joint angle speed.
        /// </value>
        public float JointAngleSpeed
        {
            get
            {
                if (this.Joint != null)
                {
                    return this.Joint.GetJointSpeed();
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the motor torque.
        /// </summary>
        /// <value>
        /// The motor torque.
        /// </value>
        public float MotorTorque
        {
            get
            {
                if (this.Joint != null)
                {
                    // Torque is read through the inverse of the last step time, so the value
                    // depends on the most recent step size; it is zero while no joint exists.
                    return this.Joint.GetMotorTorque(this.simulation.InvLastStep);
                }

                return 0;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Box2DRevoluteJoint" /> class.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <param name="def">The definition.</param>
        public Box2DRevoluteJoint(Box2DSimulation simulation, RevoluteJointDef2D def)
         : base(simulation, def)
        {
        }

        /// <summary>
        /// Fills the specified b2 definition.
        /// </summary>
        /// <param name="b2Def">The b2 definition.</param>
        protected override void FillJointDefinition(b2RevoluteJointDef b2Def)
        {
            base.FillJointDefinition(b2Def);

            // Angles and motor values are copied without conversion; only the positional anchors
            // below go through the world scale.
            b2Def.referenceAngle = this.def.ReferenceAngle;
            b2Def.enableLimit = this.def.AngleLimitDef.EnableLimits;
            b2Def.lowerAngle = this.def.AngleLimitDef.LowerAngle;
            b2Def.upperAngle = this.def.AngleLimitDef.UpperAngle;
            b2Def.enableMotor = this.def.MotorDef.EnableMotor;
            b2Def.motorSpeed = this.def.MotorDef.MotorSpeed;
            b2Def.maxMotorTorque = this.def.MotorDef.MaxMotorTorque;
            // Anchors are positions, so they are scaled from engine to physics units as in the
            // distance joint.
            b2Def.localAnchorA = Box2DConverters.ToBox2D(this.def.LocalAnchorA, this.simulation.WorldScale);
            b2Def.localAnchorB = Box2DConverters.ToBox2D(this.def.LocalAnchorB, this.simulation.WorldScale);
        }

        /// <summary>
        /// Sets the limits.
        /// </summary>
        /// <param name="lower">The lower.</param>
        /// <param name="upper">The upper.</param>
        public void SetLimits(float lower, float upper)
        {
            // Like the other setters, the angles are always saved to the definition so a joint
            // created later starts with them; the live joint is updated only if it already exists.
            this.def.AngleLimitDef.LowerAngle = lower;
            this.def.AngleLimitDef.UpperAngle = upper;

            if (this.Joint != null)
            {
                this.Joint.SetLimits(lower, upper);
            }
        }
    }
}
