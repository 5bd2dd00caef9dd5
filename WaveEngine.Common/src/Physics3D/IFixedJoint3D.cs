using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A joint that fixes two bodies together.
    /// </summary>
    public interface IFixedJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets the frame offset a.
        /// </summary>
        Matrix FrameOffsetA { get; }

        /// <summary>
        /// Gets the frame offset b.
        /// </summary>
        Matrix FrameOffsetB { get; }

        /// <summary>
        /// Sets the frames.
        /// </summary>
        /// <param name="frameA">The frame a.</param>
        /// <param name="frameB">The frame b.</param>
        void SetFrames(Matrix frameA, Matrix frameB);
    }
}
