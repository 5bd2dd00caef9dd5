using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// The forces and torques a joint applied in the last step.
    /// </summary>
    public interface IJointFeedback3D
    {
        /// <summary>
        /// Gets the applied force body a.
        /// </summary>
        Vector3 AppliedForceBodyA { get; }

        /// <summary>
        /// Gets the applied torque body a.
        /// </summary>
        Vector3 AppliedTorqueBodyA { get; }

        /// <summary>
        /// Gets the applied force body b.
        /// </summary>
        Vector3 AppliedForceBodyB { get; }

        /// <summary>
        /// Gets the applied torque body b.
        /// </summary>
        Vector3 AppliedTorqueBodyB { get; }
    }
}
