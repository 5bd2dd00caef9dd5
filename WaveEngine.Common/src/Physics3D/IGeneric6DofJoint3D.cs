using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A joint with six degrees of freedom, each of which can be limited.
    /// </summary>
    public interface IGeneric6DofJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets or sets the angular lower limit.
        /// </summary>
        Vector3 AngularLowerLimit { get; set; }

        /// <summary>
        /// Gets or sets the angular upper limit.
        /// </summary>
        Vector3 AngularUpperLimit { get; set; }

        /// <summary>
        /// Gets or sets the linear lower limit.
        /// </summary>
        Vector3 LinearLowerLimit { get; set; }

        /// <summary>
        /// Gets or sets the linear upper limit.
        /// </summary>
        Vector3 LinearUpperLimit { get; set; }

        /// <summary>
        /// Gets the frame offset a.
        /// </summary>
        Matrix FrameOffsetA { get; }

        /// <summary>
        /// Gets the frame offset b.
        /// </summary>
        Matrix FrameOffsetB { get; }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        int Flags { get; }

        /// <summary>
        /// Gets or sets a value indicating whether use frame offset.
        /// </summary>
        bool UseFrameOffset { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether use linear reference frame a.
        /// </summary>
        bool UseLinearReferenceFrameA { get; set; }

        /// <summary>
        /// Sets the axis.
        /// </summary>
        /// <param name="axis1">The axis1.</param>
        /// <param name="axis2">The axis2.</param>
        void SetAxis(Vector3 axis1, Vector3 axis2);

        /// <summary>
        /// Sets the frames.
        /// </summary>
        /// <param name="frameA">The frame a.</param>
        /// <param name="frameB">The frame b.</param>
        void SetFrames(Matrix frameA, Matrix frameB);

        /// <summary>
        /// Sets the limit.
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <param name="low">The low.</param>
        /// <param name="high">The high.</param>
        void SetLimit(DOFType axis, float low, float high);

        /// <summary>
        /// Gets the angle.
        /// </summary>
        /// <param name="axisIndex">The axis index.</param>
        /// <returns>The result.</returns>
        float GetAngle(DOFType axisIndex);

        /// <summary>
        /// Gets the axis.
        /// </summary>
        /// <param name="axisIndex">The axis index.</param>
        /// <returns>The result.</returns>
        Vector3 GetAxis(DOFType axisIndex);

        /// <summary>
        /// Determines whether a degree of freedom is limited.
        /// </summary>
        /// <param name="axisIndex">The axis index.</param>
        /// <returns>The result.</returns>
        bool IsLimited(DOFType axisIndex);
    }
}
