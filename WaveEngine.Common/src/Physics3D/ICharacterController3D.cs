using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A kinematic character controller.
    /// </summary>
    public interface ICharacterController3D : IPhysicAction3D
    {
        /// <summary>
        /// Gets or sets the step height.
        /// </summary>
        /// <value>The step height.</value>
        float StepHeight { get; set; }

        /// <summary>
        /// Gets or sets the fall speed.
        /// </summary>
        /// <value>The fall speed.</value>
        float FallSpeed { get; set; }

        /// <summary>
        /// Gets or sets the jump speed.
        /// </summary>
        /// <value>The jump speed.</value>
        float JumpSpeed { get; set; }

        /// <summary>
        /// Gets or sets the max slope.
        /// </summary>
        /// <value>The max slope.</value>
        float MaxSlope { get; set; }

        /// <summary>
        /// Gets or sets the gravity.
        /// </summary>
        /// <value>The gravity.</value>
        float Gravity { get; set; }

        /// <summary>
        /// Gets a value indicating whether [on ground].
        /// </summary>
        /// <value><c>true</c> if [on ground]; otherwise, <c>false</c>.</value>
        bool OnGround { get; }

        /// <summary>
        /// Jumps.
        /// </summary>
        void Jump();

        /// <summary>
        /// Jumps.
        /// </summary>
        /// <param name="jumpDirection">The jump direction.</param>
        void Jump(Vector3 jumpDirection);

        /// <summary>
        /// Teleports the character to a new position.
        /// </summary>
        /// <param name="newPosition">The new position.</param>
        void Teleport(Vector3 newPosition);

        /// <summary>
        /// Sets the speed vector.
        /// </summary>
        /// <param name="velocity">The velocity.</param>
        void SetVelocity(Vector3 velocity);
    }
}
