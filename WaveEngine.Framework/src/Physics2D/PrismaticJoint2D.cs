using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// The prismatic joint constrains two bodies to move relatively
    /// along a translation axis. The relative rotation is fixed.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    [AllowMultipleInstances()]
    public class PrismaticJoint2D : Joint2D<IPrismaticJoint2D, PrismaticJointDef2D>
    {
        [DataMember]
        private float referenceAngle;

        [DataMember]
        private float axisAngle;

        [DataMember]
        private bool enableLimits = false;

        [DataMember]
        private float lowerTranslation;

        [DataMember]
        private float upperTranslation;

        [DataMember]
        private bool enableMotor = false;

        [DataMember]
        private float motorSpeed;

        [DataMember]
        private float maxMotorForce;

        /// <summary>
        /// Gets or sets the reference angle.
        /// </summary>
        /// <value>
        /// The reference angle.
        /// </value>
        [RenderProperty(typeof(FloatRadianToDegreeConverter), Tooltip = "The constrained angle between the bodies: bodyB_angle - bodyA_angle.")]
        public float ReferenceAngle
        {
            get
            {
                return this.referenceAngle;
            }

            set
            {
                // These angle values go through RefreshJointValue rather than straight to the
                // joint, since they are set in the joint definition.
                this.RefreshJointValue(ref this.referenceAngle, value);
            }
        }

        /// <summary>
        /// Gets or sets the axis angle.
        /// </summary>
        /// <value>
        /// The axis angle.
        /// </value>
        [RenderProperty(typeof(FloatRadianToDegreeConverter), Tooltip = "The local Z rotation angle. ")]
        public float AxisAngle
        {
            get
            {
                return this.axisAngle;
            }

            set
            {
                this.RefreshJointValue(ref this.axisAngle, value);
            }
        }

        /// <summary>
        /// Gets or sets the EnableLimits value.
        /// </summary>
        /// <value>
        /// The EnableLimits value.
        /// </value>
        [RenderProperty(Tooltip = "Enable/disable the joint limit.")]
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
        /// Gets or sets the LowerTranslationLimit value.
        /// </summary>
        /// <value>
        /// The LowerTranslationLimit value.
        /// </value>
        [RenderProperty(Tooltip = "The lower translation limit, usually in meters.")]
        public float LowerTranslationLimit
        {
            get
            {
                return this.lowerTranslation;
            }

            set
            {
                // Lower stays at least one float epsilon (about 1.19e-7) below upper. For example,
                // with upper at 2, setting lower to 5 stores about 1.99999988.
                this.lowerTranslation = Math.Min(value, this.upperTranslation - 1.1920929E-07f);
                if (this.joint != null)
                {
                    // Both limits are sent together, so the live joint always gets a pair that has
                    // already been ordered.
                    this.joint.SetLimits(this.lowerTranslation, this.upperTranslation);
                }
            }
        }

        /// <summary>
        /// Gets or sets the UpperTranslationLimit value.
        /// </summary>
        /// <value>
        /// The UpperTranslationLimit value.
        /// </value>
        [RenderProperty(Tooltip = "The upper translation limit, usually in meters. ")]
        public float UpperTranslationLimit
        {
            get
            {
                return this.upperTranslation;
            }

            set
            {
                // Upper stays at least one float epsilon above lower, so lower is always less than
                // upper. The order of setting them matters: raising lower first can be clamped by
                // the old upper.
                this.upperTranslation = Math.Max(value, this.lowerTranslation + 1.1920929E-07f);
                if (this.joint != null)
                {
                    this.joint.SetLimits(this.lowerTranslation, this.upperTranslation);
                }
            }
        }

        /// <summary>
        /// Gets or sets the EnableMotor value.
        /// </summary>
        /// <value>
        /// The EnableMotor value.
        /// </value>
        [RenderProperty(Tooltip = "Enable/disable the joint motor.")]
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
        [RenderProperty(Tooltip = "The desired motor speed in radians per second.")]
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
        /// Gets or sets the MaxMotorForce value.
        /// </summary>
        /// <value>
        /// The MaxMotorForce value.
        /// </value>
        [RenderPropertyAsFInput(MinLimit = 0, MaxLimit = float.MaxValue, Tooltip = "The maximum motor torque, usually in N-m. ")]
        public float MaxMotorForce
        {
            get
            {
                return this.maxMotorForce;
            }

            set
            {
                // Negative values are clamped to zero, which matches the editor's minimum of 0.
                this.maxMotorForce = Math.Max(0, value);
                if (this.joint != null)
                {
                    this.joint.MaxMotorForce = this.maxMotorForce;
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
        /// <returns>
        /// True if fill the joint definition.
        /// </returns>
        protected override bool FillJointDef(PrismaticJointDef2D jointDef)
        {
            if (!base.FillJointDef(jointDef))
            {
                return false;
            }

            jointDef.ReferenceAngle = this.referenceAngle;
            jointDef.AxisAngle = this.axisAngle;
            jointDef.TranslationLimitsDef.EnableLimits = this.enableLimits;
            jointDef.TranslationLimitsDef.LowerLimit = this.lowerTranslation;
            jointDef.TranslationLimitsDef.UpperLimit = this.upperTranslation;
            jointDef.MotorDef.EnableMotor = this.enableMotor;
            // This reads the property, not the field; with the getter shown, both return the same
            // value.
            jointDef.MotorDef.MotorSpeed = this.MotorSpeed;
            // The force value is written into the definition's MaxMotorTorque slot.
            jointDef.MotorDef.MaxMotorTorque = this.maxMotorForce;

            return true;
        }
    }
}
