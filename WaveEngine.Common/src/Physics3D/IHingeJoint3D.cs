using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A hinge joint.
    /// </summary>
    public interface IHingeJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets the a frame.
        /// </summary>
        Matrix AFrame { get; }

        /// <summary>
        /// Gets the b frame.
        /// </summary>
        Matrix BFrame { get; }

        /// <summary>
        /// Gets or sets a value indicating whether angular only.
        /// </summary>
        bool AngularOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether enable motor.
        /// </summary>
        bool EnableMotor { get; set; }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        int Flags { get; }

        /// <summary>
        /// Gets the frame offset a.
        /// </summary>
        Matrix FrameOffsetA { get; }

        /// <summary>
        /// Gets the frame offset b.
        /// </summary>
        Matrix FrameOffsetB { get; }

        /// <summary>
        /// Gets a value indicating whether has limit.
        /// </summary>
        bool HasLimit { get; }

        /// <summary>
        /// Gets the hinge angle.
        /// </summary>
        float HingeAngle { get; }

        /// <summary>
        /// Gets the limit bias factor.
        /// </summary>
        float LimitBiasFactor { get; }

        /// <summary>
        /// Gets the limit relaxation factor.
        /// </summary>
        float LimitRelaxationFactor { get; }

        /// <summary>
        /// Gets the limit sign.
        /// </summary>
        float LimitSign { get; }

        /// <summary>
        /// Gets the limit softness.
        /// </summary>
        float LimitSoftness { get; }

        /// <summary>
        /// Gets the lower limit.
        /// </summary>
        float LowerLimit { get; }

        /// <summary>
        /// Gets or sets the max motor impulse.
        /// </summary>
        float MaxMotorImpulse { get; set; }

        /// <summary>
        /// Gets the motor target velocity.
        /// </summary>
        float MotorTargetVelocity { get; }

        /// <summary>
        /// Gets the solve limit.
        /// </summary>
        int SolveLimit { get; }

        /// <summary>
        /// Gets the upper limit.
        /// </summary>
        float UpperLimit { get; }

        /// <summary>
        /// Gets or sets a value indicating whether use frame offset.
        /// </summary>
        bool UseFrameOffset { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether use reference frame a.
        /// </summary>
        bool UseReferenceFrameA { get; set; }

        /// <summary>
        /// Sets the axis.
        /// </summary>
        /// <param name="axis">The axis.</param>
        void SetAxis(Vector3 axis);

        /// <summary>
        /// Sets the frames.
        /// </summary>
        /// <param name="frameA">The frame a.</param>
        /// <param name="frameB">The frame b.</param>
        void SetFrames(Matrix frameA, Matrix frameB);

        /// <summary>
        /// Sets the limit.
        /// </summary>
        /// <param name="low">The low.</param>
        /// <param name="high">The high.</param>
        /// <param name="softness">The softness.</param>
        /// <param name="biasFactor">The bias factor.</param>
        /// <param name="relaxationFactor">The relaxation factor.</param>
        void SetLimit(float low, float high, float softness, float biasFactor, float relaxationFactor);

        /// <summary>
        /// Sets the motor target.
        /// </summary>
        /// <param name="targetAngle">The target angle.</param>
        /// <param name="deltaTime">The delta time.</param>
        void SetMotorTarget(float targetAngle, float deltaTime);

        /// <summary>
        /// Sets the motor target.
        /// </summary>
        /// <param name="qAinB">The q ain b.</param>
        /// <param name="deltaTime">The delta time.</param>
        void SetMotorTarget(Quaternion qAinB, float deltaTime);

        /// <summary>
        /// Enables the angular motor.
        /// </summary>
        /// <param name="motorEnabled">The motor enabled.</param>
        /// <param name="targetVelocity">The target velocity.</param>
        /// <param name="maxMotorImpulse">The max motor impulse.</param>
        void EnableAngularMotor(bool motorEnabled, float targetVelocity, float maxMotorImpulse);
    }
}
