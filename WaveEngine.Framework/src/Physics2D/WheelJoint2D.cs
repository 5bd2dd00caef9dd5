using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// A wheel joint. This joint provides two degrees of freedom: translation
    /// along an axis fixed in bodyA and rotation in the plane. You can use
    /// a joint limit to restrict the range of motion and a joint motor to
    /// drive the rotation or to model rotational friction. This joint is
    /// designed for vehicle suspensions.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    [AllowMultipleInstances()]
    public class WheelJoint2D : Joint2D<IWheelJoint2D, WheelJointDef2D>
    {
        [DataMember]
        private float axisAngle;

        [DataMember]
        private bool enableMotor = false;

        [DataMember]
        private float motorSpeed;

        [DataMember]
        private float maxMotorTorque;

        [DataMember]
        private float dampingRatio;

        [DataMember]
        private float frequencyHz;

        /// <summary>
        /// Gets or sets the AxisAngle value.
        /// </summary>
        /// <value>
        /// The AxisAngle value.
        /// </value>
        [RenderProperty(typeof(FloatRadianToDegreeConverter), Tooltip = "The local Z angle.")]
        public float AxisAngle
        {
            get
            {
                return this.axisAngle;
            }

            set
            {
                // The axis angle is routed through RefreshJointValue, as are the other angle
                // properties.
                this.RefreshJointValue(ref this.axisAngle, value);
            }
        }

        /// <summary>
        /// Gets or sets the DampingRatio value.
        /// </summary>
        /// <value>
        /// The DampingRatio value.
        /// </value>
        [RenderPropertyAsSlider(0, 1, 0.01f, Tooltip = "Suspension damping ratio, one indicates critical damping.")]
        public float SpringDampingRatio
        {
            get
            {
                return this.dampingRatio;
            }

            set
            {
                this.dampingRatio = value;

                if (this.joint != null)
                {
                    this.joint.SpringDampingRatio = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the FrequencyHz value.
        /// </summary>
        /// <value>
        /// The FrequencyHz value.
        /// </value>
        [RenderPropertyAsFInput(MinLimit = 0, MaxLimit = float.MaxValue, Tooltip = "Suspension frequency, zero indicates no suspension.")]
        public float SpringFrequencyHz
        {
            get
            {
                return this.frequencyHz;
            }

            set
            {
                this.frequencyHz = value;

                if (this.joint != null)
                {
                    this.joint.SpringFrequencyHz = value;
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
        /// Gets or sets the MaxMotorTorque value.
        /// </summary>
        /// <value>
        /// The MaxMotorTorque value.
        /// </value>
        [RenderPropertyAsFInput(MinLimit = 0, MaxLimit = float.MaxValue, Tooltip = "The maximum motor torque, usually in N-m.")]
        public float MaxMotorTorque
        {
            get
            {
                return this.maxMotorTorque;
            }

            set
            {
                // Negative torque is clamped to zero before it is stored or sent on.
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

            // The suspension defaults to 2 Hz with 0.7 damping.
            this.dampingRatio = 0.7f;
            this.frequencyHz = 2.0f;
            // The axis defaults to a right angle, stored in radians as the editor converter expects.
            this.axisAngle = (float)(Math.PI / 2);
        }

        /// <summary>
        /// Fills the joint definition.
        /// </summary>
        /// <param name="jointDef">The joint definition.</param>
        /// <returns>
        /// True if fill the joint definition.
        /// </returns>
        protected override bool FillJointDef(WheelJointDef2D jointDef)
        {
            if (!base.FillJointDef(jointDef))
            {
                return false;
            }

            jointDef.AxisAngle = this.axisAngle;
            // The field names frequencyHz and dampingRatio map onto the spring settings in the
            // definition.
            jointDef.FrequencyHz = this.frequencyHz;
            jointDef.DampingRatio = this.dampingRatio;
            jointDef.MotorDef.EnableMotor = this.enableMotor;
            jointDef.MotorDef.MotorSpeed = this.MotorSpeed;
            jointDef.MotorDef.MaxMotorTorque = this.maxMotorTorque;

            return true;
        }
    }
}
