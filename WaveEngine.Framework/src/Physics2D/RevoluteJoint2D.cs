using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// A revolute joint constrains to bodies to share a common
    /// point while they are free to rotate about the point. The
    /// relative rotation about the shared point is the joint angle.
    /// You can limit the relative rotation with a joint limit that
    /// specifies a lower and upper angle. You can use a motor to
    /// drive the relative rotation about the shared point. A maximum
    /// motor torque is provided so that infinite forces are not
    /// generated.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    [AllowMultipleInstances()]
    public class RevoluteJoint2D : Joint2D<IRevoluteJoint2D, RevoluteJointDef2D>
    {
        [DataMember]
        private float referenceAngle;

        [DataMember]
        private bool enableLimits = false;

        [DataMember]
        private float lowerAngle;

        [DataMember]
        private float upperAngle;

        [DataMember]
        private bool enableMotor = false;

        [DataMember]
        private float motorSpeed;

        [DataMember]
        private float maxMotorTorque;

        /// <summary>
        /// Gets or sets the ReferenceAngle value.
        /// </summary>
        /// <value>
        /// The ReferenceAngle value.
        /// </value>
        [RenderProperty(typeof(FloatRadianToDegreeConverter), Tooltip = "The bodyB angle minus bodyA angle in the reference state (radians).")]
        public float ReferenceAngle
        {
            get
            {
                return this.referenceAngle;
            }

            set
            {
                // The reference angle is routed through RefreshJointValue, as in the other joints.
                this.RefreshJointValue(ref this.referenceAngle, value);
            }
        }
        
        /// <summary>
        /// Gets or sets the EnableLimits value.
        /// </summary>
        /// <value>
        /// The EnableLimits value.
        /// </value>
        [RenderProperty(Tooltip = "A flag to enable joint limits.")]
        public bool EnableLimits
        {
            get
            {
                return this.enableLimits;
            }

            set
            {
                this.enableLimits = value;

                if (this.joint != null)
                {
                    this.joint.EnableLimits = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the LowerAngle value.
        /// </summary>
        /// <value>
        /// The LowerAngle value.
        /// </value>
        [RenderProperty(typeof(FloatRadianToDegreeConverter), Tooltip = "The lower angle for the joint limit (radians).")]
        public float LowerAngle
        {
            get
            {
                return this.lowerAngle;
            }

            set
            {
                // Lower angle is kept at least one float epsilon below upper. For example, with
                // upper at 0, setting lower to 1 stores about -1.19e-7.
                this.lowerAngle = Math.Min(value, this.upperAngle - 1.1920929E-07f);
                if (this.joint != null)
                {
                    // Both limits are sent at once, so the live joint never sees a reversed range.
                    this.joint.SetLimits(this.lowerAngle, this.upperAngle);
                }
            }
        }

        /// <summary>
        /// Gets or sets the UpperAngle value.
        /// </summary>
        /// <value>
        /// The UpperAngle value.
        /// </value>
        [RenderProperty(typeof(FloatRadianToDegreeConverter), Tooltip = "The upper angle for the joint limit (radians).")]
        public float UpperAngle
        {
            get
            {
                return this.upperAngle;
            }

            set
            {
                // Upper angle is kept at least one float epsilon above lower; after clamping, the
                // stored value can differ from the one assigned.
                this.upperAngle = Math.Max(value, this.lowerAngle + 1.1920929E-07f);
                if (this.joint != null)
                {
                    this.joint.SetLimits(this.lowerAngle, this.upperAngle);
                }
            }
        }

        /// <summary>
        /// Gets or sets the EnableMotor value.
        /// </summary>
        /// <value>
        /// The EnableMotor value.
        /// </value>
        [RenderProperty(Tooltip = "A flag to enable the joint motor.")]
        public bool EnableMotor
        {
            get
            {
                return this.enableMotor;
            }

            set
            {
                this.enableMotor = value;

                if (this.joint != null)
                {
                    this.joint.EnableMotor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the MotorSpeed value.
        /// </summary>
        /// <value>
        /// The MotorSpeed value.
        /// </value>
        [RenderProperty(Tooltip = "The desired motor speed. Usually in radians per second.")]
        public float MotorSpeed
        {
            get
            {
                return this.motorSpeed;
            }

            set
            {
                this.motorSpeed = value;
                if (this.joint != null)
                {
                    this.joint.MotorSpeed = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the MaxMotorTorque value.
        /// </summary>
        /// <value>
        /// The MaxMotorTorque value.
        /// </value>
        [RenderPropertyAsFInput(MinLimit = 0, MaxLimit = float.MaxValue, Tooltip = "The maximum motor torque used to achieve the desired motor speed. Usually in N-m.")]
        public float MaxMotorTorque
        {
            get
            {
                return this.maxMotorTorque;
            }

            set
            {
                // Negative torque is clamped to zero.
                this.maxMotorTorque = Math.Max(0, value);
                if (this.joint != null)
                {
                    this.joint.MaxMotorTorque = this.maxMotorTorque;
                }
            }
        }

        /// <summary>
        /// Defaults the values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
        }

        /// <summary>
        /// Fills the joint definition.
        /// </summary>
        /// <param name="jointDef">The joint definition.</param>
        /// <returns>True if fill the joint definition.</returns>
        protected override bool FillJointDef(RevoluteJointDef2D jointDef)
        {
            if (!base.FillJointDef(jointDef))
            {
                return false;
            }

            jointDef.ReferenceAngle = this.referenceAngle;
            jointDef.AngleLimitDef.EnableLimits = this.enableLimits;
            jointDef.AngleLimitDef.LowerAngle = this.lowerAngle;
            jointDef.AngleLimitDef.UpperAngle = this.upperAngle;
            jointDef.MotorDef.EnableMotor = this.enableMotor;
            jointDef.MotorDef.MotorSpeed = this.MotorSpeed;
            jointDef.MotorDef.MaxMotorTorque = this.maxMotorTorque;

            return true;
        }
    }
}
