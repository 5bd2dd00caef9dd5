using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A slider joint.
    /// </summary>
    public interface ISliderJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets a value indicating whether use angular limit.
        /// </summary>
        bool UseAngularLimit { get; }

        /// <summary>
        /// Gets or sets the lower angular limit.
        /// </summary>
        float LowerAngularLimit { get; set; }

        /// <summary>
        /// Gets or sets the upper angular limit.
        /// </summary>
        float UpperAngularLimit { get; set; }

        /// <summary>
        /// Gets a value indicating whether use linear limit.
        /// </summary>
        bool UseLinearLimit { get; }

        /// <summary>
        /// Gets or sets the lower linear limit.
        /// </summary>
        float LowerLinearLimit { get; set; }

        /// <summary>
        /// Gets or sets the upper linear limit.
        /// </summary>
        float UpperLinearLimit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether enable linear motor.
        /// </summary>
        bool EnableLinearMotor { get; set; }

        /// <summary>
        /// Gets or sets the max linear motor force.
        /// </summary>
        float MaxLinearMotorForce { get; set; }

        /// <summary>
        /// Gets or sets the target linear motor velocity.
        /// </summary>
        float TargetLinearMotorVelocity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether enable angular motor.
        /// </summary>
        bool EnableAngularMotor { get; set; }

        /// <summary>
        /// Gets or sets the max angular motor force.
        /// </summary>
        float MaxAngularMotorForce { get; set; }

        /// <summary>
        /// Gets or sets the target angular motor velocity.
        /// </summary>
        float TargetAngularMotorVelocity { get; set; }

        /// <summary>
        /// Gets the ancor in a.
        /// </summary>
        Vector3 AncorInA { get; }

        /// <summary>
        /// Gets the ancor in b.
        /// </summary>
        Vector3 AncorInB { get; }

        /// <summary>
        /// Gets the angular depth.
        /// </summary>
        float AngularDepth { get; }

        /// <summary>
        /// Gets the angular position.
        /// </summary>
        float AngularPosition { get; }

        /// <summary>
        /// Gets the linear depth.
        /// </summary>
        float LinearDepth { get; }

        /// <summary>
        /// Gets the linear position.
        /// </summary>
        float LinearPosition { get; }

        /// <summary>
        /// Gets the calculated transform a.
        /// </summary>
        Matrix CalculatedTransformA { get; }

        /// <summary>
        /// Gets the calculated transform b.
        /// </summary>
        Matrix CalculatedTransformB { get; }

        /// <summary>
        /// Gets or sets a value indicating whether enable frame offset.
        /// </summary>
        bool EnableFrameOffset { get; set; }

        /// <summary>
        /// Gets the frame offset a.
        /// </summary>
        Matrix FrameOffsetA { get; }

        /// <summary>
        /// Gets the frame offset b.
        /// </summary>
        Matrix FrameOffsetB { get; }

        /// <summary>
        /// Gets or sets the damping dir angular.
        /// </summary>
        float DampingDirAngular { get; set; }

        /// <summary>
        /// Gets or sets the damping dir linear.
        /// </summary>
        float DampingDirLinear { get; set; }

        /// <summary>
        /// Gets or sets the damping lim angular.
        /// </summary>
        float DampingLimAngular { get; set; }

        /// <summary>
        /// Gets or sets the damping lim linear.
        /// </summary>
        float DampingLimLinear { get; set; }

        /// <summary>
        /// Gets or sets the damping ortho angular.
        /// </summary>
        float DampingOrthoAngular { get; set; }

        /// <summary>
        /// Gets or sets the damping ortho linear.
        /// </summary>
        float DampingOrthoLinear { get; set; }

        /// <summary>
        /// Gets or sets the restitution dir angular.
        /// </summary>
        float RestitutionDirAngular { get; set; }

        /// <summary>
        /// Gets or sets the restitution dir linear.
        /// </summary>
        float RestitutionDirLinear { get; set; }

        /// <summary>
        /// Gets or sets the restitution lim angular.
        /// </summary>
        float RestitutionLimAngular { get; set; }

        /// <summary>
        /// Gets or sets the restitution lim linear.
        /// </summary>
        float RestitutionLimLinear { get; set; }

        /// <summary>
        /// Gets or sets the restitution ortho angular.
        /// </summary>
        float RestitutionOrthoAngular { get; set; }

        /// <summary>
        /// Gets or sets the restitution ortho linear.
        /// </summary>
        float RestitutionOrthoLinear { get; set; }

        /// <summary>
        /// Gets or sets the softness dir angular.
        /// </summary>
        float SoftnessDirAngular { get; set; }

        /// <summary>
        /// Gets or sets the softness dir linear.
        /// </summary>
        float SoftnessDirLinear { get; set; }

        /// <summary>
        /// Gets or sets the softness lim angular.
        /// </summary>
        float SoftnessLimAngular { get; set; }

        /// <summary>
        /// Gets or sets the softness lim linear.
        /// </summary>
        float SoftnessLimLinear { get; set; }

        /// <summary>
        /// Gets or sets the softness ortho angular.
        /// </summary>
        float SoftnessOrthoAngular { get; set; }

        /// <summary>
        /// Gets or sets the softness ortho linear.
        /// </summary>
        float SoftnessOrthoLinear { get; set; }

        /// <summary>
        /// Sets the frames.
        /// </summary>
        /// <param name="frameA">The frame a.</param>
        /// <param name="frameB">The frame b.</param>
        void SetFrames(Matrix frameA, Matrix frameB);

        /// <summary>
        /// Calculates the transforms.
        /// </summary>
        /// <param name="transA">The trans a.</param>
        /// <param name="transB">The trans b.</param>
        void CalculateTransforms(Matrix transA, Matrix transB);
    }
}
