using WaveEngine.Common.Helpers;
using WaveEngine.Common.Serialization;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// A revolute joint.
    /// </summary>
    /// <seealso cref="WaveEngine.Common.Physics2D.IJoint2D" />
    public interface IRevoluteJoint2D : IJoint2D
    {
        /// <summary>
        /// Gets the reference angle.
        /// </summary>
        /// <value>
        /// The reference angle.
        /// </value>
        float ReferenceAngle { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IRevoluteJoint2D"/> has enabled motor.
        /// </summary>
        /// <value>
        /// <c>true</c> if has enabled motor; otherwise, <c>false</c>.
        /// </value>
        bool EnableMotor { get; set; }

        /// <summary>
        /// Gets or sets the motor speed.
        /// </summary>
        /// <value>
        /// The motor speed.
        /// </value>
        float MotorSpeed { get; set; }

        /// <summary>
        /// Gets or sets the maximum motor torque.
        /// </summary>
        /// <value>
        /// The maximum motor torque.
        /// </value>
        float MaxMotorTorque { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the joint limits is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if join limits are enabled; otherwise, <c>false</c>.
        /// </value>
        bool EnableLimits { get; set; }

        /// <summary>
        /// Gets the lower angle.
        /// </summary>
        /// <value>
        /// The lower angle.
        /// </value>
        float LowerAngle { get; }

        /// <summary>
        /// Gets the upper angle.
        /// </summary>
        /// <value>
        /// The upper angle.
        /// </value>
        float UpperAngle { get; }

        /// <summary>
        /// Gets the joint angle.
        /// </summary>
        /// <value>
        /// The joint angle.
        /// </value>
        float JointAngle { get; }

        /// <summary>
        /// Gets the joint speed.
        /// </summary>
        /// <value>
        /// The joint speed.
        /// </value>
        float JointAngleSpeed { get; }

        /// <summary>
        /// Gets the motor torque.
        /// </summary>
        /// <value>
        /// The motor torque.
        /// </value>
        float MotorTorque { get; }

        /// <summary>
        /// Sets the upper and lower angle limits.
        /// </summary>
        /// <param name="lower">The lower limit.</param>
        /// <param name="upper">The upper limit.</param>
        void SetLimits(float lower, float upper);
    }
}
