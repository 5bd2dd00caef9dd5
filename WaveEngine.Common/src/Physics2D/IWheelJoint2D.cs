using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// Wheel Joint 2D.
    /// </summary>
    /// <seealso cref="Common.Physics2D.IJoint2D" />
    public interface IWheelJoint2D : IJoint2D
    {
        /// <summary>
        /// Gets or sets a value indicating whether [wheel enable motor].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [wheel enable motor]; otherwise, <c>false</c>.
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
        /// Gets or sets the spring frequency hz.
        /// </summary>
        /// <value>
        /// The spring frequency hz.
        /// </value>
        float SpringFrequencyHz { get; set; }

        /// <summary>
        /// Gets or sets the spring damping ratio.
        /// </summary>
        /// <value>
        /// The spring damping ratio.
        /// </value>
        float SpringDampingRatio { get; set; }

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
        /// Gets the wheel motor torque.
        /// </summary>
        /// <value>
        /// The wheel motor torque.
        /// </value>
        float MotorTorque { get; }
    }
}
