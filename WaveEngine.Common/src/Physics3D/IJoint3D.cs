using System;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A joint between two rigid bodies of the 3D simulation.
    /// </summary>
    public interface IJoint3D : IDisposable
    {
        /// <summary>
        /// Gets or sets the breaking impulse threshold.
        /// </summary>
        float BreakingImpulseThreshold { get; set; }

        /// <summary>
        /// Gets the internal joint.
        /// </summary>
        object InternalJoint { get; }

        /// <summary>
        /// Gets the body a.
        /// </summary>
        IRigidBody3D BodyA { get; }

        /// <summary>
        /// Gets the body b.
        /// </summary>
        IRigidBody3D BodyB { get; }

        /// <summary>
        /// Occurs when the joint breaks.
        /// </summary>
        event OnBrokeEventHandler OnBroke;

        /// <summary>
        /// Gets the applied impulse.
        /// </summary>
        float AppliedImpulse { get; }

        /// <summary>
        /// Gets or sets the debug draw size.
        /// </summary>
        float DebugDrawSize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether needs feedback.
        /// </summary>
        bool NeedsFeedback { get; set; }

        /// <summary>
        /// Gets the joint feedback.
        /// </summary>
        IJointFeedback3D JointFeedback { get; }

        /// <summary>
        /// Gets or sets the override num solver iterations.
        /// </summary>
        int OverrideNumSolverIterations { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is enabled.
        /// </summary>
        bool IsEnabled { get; set; }
    }
}
