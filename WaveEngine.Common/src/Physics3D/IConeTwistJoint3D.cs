using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A cone twist joint.
    /// </summary>
    public interface IConeTwistJoint3D : IJoint3D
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
        /// Gets the swing span1.
        /// </summary>
        float SwingSpan1 { get; }

        /// <summary>
        /// Gets the swing span2.
        /// </summary>
        float SwingSpan2 { get; }

        /// <summary>
        /// Gets the twist span.
        /// </summary>
        float TwistSpan { get; }

        /// <summary>
        /// Gets or sets a value indicating whether angular only.
        /// </summary>
        bool AngularOnly { get; set; }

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
        /// Gets the limit softness.
        /// </summary>
        float LimitSoftness { get; }

        /// <summary>
        /// Gets or sets the max motor impulse.
        /// </summary>
        float MaxMotorImpulse { get; set; }

        /// <summary>
        /// Gets or sets the damping.
        /// </summary>
        float Damping { get; set; }

        /// <summary>
        /// Gets or sets the fix thresh.
        /// </summary>
        float FixThresh { get; set; }

        /// <summary>
        /// Gets a value indicating whether is max motor impulse normalized.
        /// </summary>
        bool IsMaxMotorImpulseNormalized { get; }

        /// <summary>
        /// Gets or sets a value indicating whether is motor enabled.
        /// </summary>
        bool IsMotorEnabled { get; set; }

        /// <summary>
        /// Gets a value indicating whether is past swing limit.
        /// </summary>
        bool IsPastSwingLimit { get; }

        /// <summary>
        /// Gets or sets the motor target.
        /// </summary>
        Quaternion MotorTarget { get; set; }

        /// <summary>
        /// Gets the relaxation factor.
        /// </summary>
        float RelaxationFactor { get; }

        /// <summary>
        /// Gets the solve swing limit.
        /// </summary>
        int SolveSwingLimit { get; }

        /// <summary>
        /// Gets the solve twist limit.
        /// </summary>
        int SolveTwistLimit { get; }

        /// <summary>
        /// Gets or sets the twist limit sign.
        /// </summary>
        float TwistLimitSign { get; set; }

        /// <summary>
        /// Sets the frames.
        /// </summary>
        /// <param name="frameA">The frame a.</param>
        /// <param name="frameB">The frame b.</param>
        void SetFrames(Matrix frameA, Matrix frameB);

        /// <summary>
        /// Sets the limit.
        /// </summary>
        /// <param name="swingSpan1">The swing span1.</param>
        /// <param name="swingSpan2">The swing span2.</param>
        /// <param name="twistSpan">The twist span.</param>
        /// <param name="softness">The softness.</param>
        /// <param name="biasFactor">The bias factor.</param>
        /// <param name="relaxationFactor">The relaxation factor.</param>
        void SetLimit(float swingSpan1, float swingSpan2, float twistSpan, float softness = 1, float biasFactor = 0.3f, float relaxationFactor = 1);

        /// <summary>
        /// Sets the motor target in constraint space.
        /// </summary>
        /// <param name="target">The target.</param>
        void SetMotorTargetInConstraintSpace(Quaternion target);

        /// <summary>
        /// Sets the max motor impulse normalized.
        /// </summary>
        /// <param name="impulse">The impulse.</param>
        void SetMaxMotorImpulseNormalized(float impulse);
    }
}
