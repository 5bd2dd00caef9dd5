using WaveEngine.Common.Helpers;
using WaveEngine.Common.Serialization;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// A prismatic joint.
    /// </summary>
    /// <seealso cref="WaveEngine.Common.Physics2D.IJoint2D" />
    public interface IPrismaticJoint2D : IJoint2D
    {
        /// <summary>
        /// Gets the reference angle.
        /// </summary>
        /// <value>
        /// The reference angle.
        /// </value>
        float ReferenceAngle { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IPrismaticJoint2D"/> has enabled motor.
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
        /// Gets or sets the maximum motor force.
        /// </summary>
        /// <value>
        /// The maximum motor force.
        /// </value>
        float MaxMotorForce { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the joint limits is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if join limits are enabled; otherwise, <c>false</c>.
        /// </value>
        bool EnableLimits { get; set; }

        /// <summary>
        /// Gets the lower limit.
        /// </summary>
        /// <value>
        /// The lower limit.
        /// </value>
        float LowerLimit { get; }

        /// <summary>
        /// Gets the upper limit.
        /// </summary>
        /// <value>
        /// The upper limit.
        /// </value>
        float UpperLimit { get; }

        /// <summary>
        /// Gets the joint translation.
        /// </summary>
        /// <value>
        /// The joint translation.
        /// </value>
        float JointTranslation { get; }

        /// <summary>
        /// Gets the joint translation speed.
        /// </summary>
        /// <value>
        /// The joint translation speed.
        /// </value>
        float JointTranslationSpeed { get; }

        /// <summary>
        /// Gets the motor force.
        /// </summary>
        /// <value>
        /// The motor force.
        /// </value>
        float MotorForce { get; }

        /// <summary>
        /// Sets the upper and lower angle limits.
        /// </summary>
        /// <param name="lower">The lower limit.</param>
        /// <param name="upper">The upper limit.</param>
        void SetLimits(float lower, float upper);
    }
}
