using System.Collections.Generic;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Serialization;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// Rigid Body Type
    /// </summary>
    public enum RigidBodyType2D
    {
        /// <summary>
        /// Static
        /// </summary>
        Static,

        /// <summary>
        /// Kinematic
        /// </summary>
        Kinematic,

        /// <summary>
        /// Dynamic
        /// </summary>
        Dynamic,
    }

    /// <summary>
    /// Rigid body mass
    /// </summary>
    public struct RigidBodyMassData2D
    {
        /// <summary>
        /// The mass, usually in kilograms (kg).
        /// </summary>
        public float Mass;

        /// <summary>
        /// The position of the shape's centroid relative to the body's origin.
        /// </summary>
        public Vector2 Center;

        /// <summary>
        /// The rotational inertia of the shape about the local origin.
        /// </summary>
        public float I;
    }

    /// <summary>
    /// Rigid Body 2D
    /// </summary>
    public interface IRigidBody2D
    {
        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        Vector2 Position { get; }

        /// <summary>
        /// Gets the angle.
        /// </summary>
        /// <value>
        /// The angle.
        /// </value>
        float Angle { get; }

        /// <summary>
        /// Gets or sets the linear velocity.
        /// </summary>
        /// <value>
        /// The linear velocity.
        /// </value>
        Vector2 LinearVelocity { get; set; }

        /// <summary>
        /// Gets or sets the angular velocity.
        /// </summary>
        /// <value>
        /// The angular velocity.
        /// </value>
        float AngularVelocity { get; set; }

        /// <summary>
        /// Gets or sets the linear damping.
        /// </summary>
        /// <value>
        /// The linear damping.
        /// </value>
        float LinearDamping { get; set; }

        /// <summary>
        /// Gets or sets the angular damping.
        /// </summary>
        /// <value>
        /// The angular damping.
        /// </value>
        float AngularDamping { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow sleep].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow sleep]; otherwise, <c>false</c>.
        /// </value>
        bool AllowSleep { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IRigidBody2D"/> is awake.
        /// </summary>
        /// <value>
        ///   <c>true</c> if awake; otherwise, <c>false</c>.
        /// </value>
        bool Awake { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [fixed rotation].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [fixed rotation]; otherwise, <c>false</c>.
        /// </value>
        bool FixedRotation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IRigidBody2D"/> is bullet.
        /// </summary>
        /// <value>
        ///   <c>true</c> if bullet; otherwise, <c>false</c>.
        /// </value>
        bool Bullet { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IRigidBody2D"/> is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if active; otherwise, <c>false</c>.
        /// </value>
        bool Active { get; set; }

        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        /// <value>
        /// The user data.
        /// </value>
        object UserData { get; set; }

        /// <summary>
        /// Gets or sets the gravity scale.
        /// </summary>
        /// <value>
        /// The gravity scale.
        /// </value>
        float GravityScale { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        RigidBodyType2D Type { get; set; }

        /// <summary>
        /// Gets the world center.
        /// </summary>
        /// <value>
        /// The world center.
        /// </value>
        Vector2 WorldCenter { get; }

        /// <summary>
        /// Gets the local center.
        /// </summary>
        /// <value>
        /// The local center.
        /// </value>
        Vector2 LocalCenter { get; }

        /// <summary>
        /// Gets the collider list.
        /// </summary>
        /// <value>
        /// The collider list.
        /// </value>
        IEnumerable<ICollider2D> ColliderList { get; }

        /// <summary>
        /// Gets the mass.
        /// </summary>
        /// <value>
        /// The mass.
        /// </value>
        float Mass { get; }

        /// <summary>
        /// Gets the inertia.
        /// </summary>
        /// <value>
        /// The inertia.
        /// </value>
        float Inertia { get; }

        /// <summary>
        /// Gets or sets the mass data.
        /// </summary>
        /// <value>
        /// The mass data.
        /// </value>
        RigidBodyMassData2D MassData { get; set; }

        /// <summary>
        /// Sets the transform.
        /// </summary>
        /// <param name="worldPosition">The world position.</param>
        /// <param name="angle">The angle.</param>
        void SetTransform(Vector2 worldPosition, float angle);

        /// <summary>
        /// Applies the force.
        /// </summary>
        /// <param name="force">The force.</param>
        /// <param name="point">The point.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        void ApplyForce(Vector2 force, Vector2 point, bool wake = true);

        /// <summary>
        /// Applies the force to center.
        /// </summary>
        /// <param name="force">The force.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        void ApplyForceToCenter(Vector2 force, bool wake = true);

        /// <summary>
        /// Applies the linear impulse.
        /// </summary>
        /// <param name="impulse">The impulse.</param>
        /// <param name="point">The point.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        void ApplyLinearImpulse(Vector2 impulse, Vector2 point, bool wake = true);

        /// <summary>
        /// Applies the torque.
        /// </summary>
        /// <param name="torque">The torque.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        void ApplyTorque(float torque, bool wake = true);

        /// <summary>
        /// Creates the collider.
        /// </summary>
        /// <param name="def">The definition.</param>
        /// <returns>Collider created.</returns>
        ICollider2D CreateCollider(ColliderDef2D def);

        /// <summary>
        /// Destroys the collider.
        /// </summary>
        /// <param name="collider">The collider.</param>
        void DestroyCollider(ICollider2D collider);

        /// <summary>
        /// Gets the linear velocity from local point.
        /// </summary>
        /// <param name="localPoint">The local point.</param>
        /// <returns>Local point</returns>
        Vector2 GetLinearVelocityFromLocalPoint(Vector2 localPoint);

        /// <summary>
        /// Gets the linear velocity from world point.
        /// </summary>
        /// <param name="localPoint">The local point.</param>
        /// <returns>Local point</returns>
        Vector2 GetLinearVelocityFromWorldPoint(Vector2 localPoint);

        /// <summary>
        /// Gets the local point.
        /// </summary>
        /// <param name="worldPoint">The world point.</param>
        /// <returns>Local point</returns>
        Vector2 GetLocalPoint(Vector2 worldPoint);

        /// <summary>
        /// Gets the local vector.
        /// </summary>
        /// <param name="worldVector">The world vector.</param>
        /// <returns>Local vector result</returns>
        Vector2 GetLocalVector(Vector2 worldVector);

        /// <summary>
        /// Gets the world point.
        /// </summary>
        /// <param name="localPoint">The local point.</param>
        /// <returns>World point</returns>
        Vector2 GetWorldPoint(Vector2 localPoint);

        /// <summary>
        /// Gets the world vector.
        /// </summary>
        /// <param name="localVector">The local vector.</param>
        /// <returns>World vector</returns>
        Vector2 GetWorldVector(Vector2 localVector);

        /// <summary>
        /// Resets the mass data.
        /// </summary>
        void ResetMassData();
    }
}
