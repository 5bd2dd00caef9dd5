using System.Collections.Generic;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A body of the 3D simulation.
    /// </summary>
    public interface IPhysicBody3D
    {
        /// <summary>
        /// Gets the rigidBody.
        /// </summary>
        /// <value>The rigidBody.</value>
        object InternalBody { get; }

        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        /// <value>The user data.</value>
        object UserData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is trigger.
        /// </summary>
        /// <value><c>true</c> if this instance is trigger; otherwise, <c>false</c>.</value>
        bool IsSensor { get; set; }

        /// <summary>
        /// Gets or sets the friction.
        /// </summary>
        /// <value>The friction.</value>
        float Friction { get; set; }

        /// <summary>
        /// Gets or sets the restitution.
        /// </summary>
        /// <value>The restitution.</value>
        float Restitution { get; set; }

        /// <summary>
        /// Gets or sets the body flags.
        /// </summary>
        /// <value>The body flags.</value>
        StaticBody3DFlags Flags { get; set; }

        /// <summary>
        /// Gets the physics transform.
        /// </summary>
        Matrix Transform { get; }

        /// <summary>
        /// Gets the collider shapes associated with this body.
        /// </summary>
        /// <value>The collider shapes.</value>
        IEnumerable<IColliderShape3D> ColliderShapes { get; }

        /// <summary>
        /// Gets or sets the anisotropic friction.
        /// </summary>
        /// <value>The anisotropic friction.</value>
        Vector3 AnisotropicFriction { get; set; }

        /// <summary>
        /// Gets or sets the ccd motion threshold.
        /// </summary>
        /// <value>The ccd motion threshold.</value>
        float CcdMotionThreshold { get; set; }

        /// <summary>
        /// Gets or sets the ccd swept sphere radius.
        /// </summary>
        float CcdSweptSphereRadius { get; set; }

        /// <summary>
        /// Gets or sets Island Manager helpers.
        /// </summary>
        /// <value>The companion id.</value>
        int CompanionId { get; set; }

        /// <summary>
        /// Gets the contact damping.
        /// </summary>
        /// <value>The contact damping.</value>
        float ContactDamping { get; }

        /// <summary>
        /// Gets or sets the contact processing threshold.
        /// </summary>
        /// <value>The contact processing threshold.</value>
        float ContactProcessingThreshold { get; set; }

        /// <summary>
        /// Gets the contact stiffness.
        /// </summary>
        /// <value>The contact stiffness.</value>
        float ContactStiffness { get; }

        /// <summary>
        /// Gets or sets the deactivation time.
        /// </summary>
        /// <value>The deactivation time.</value>
        float DeactivationTime { get; set; }

        /// <summary>
        /// Gets a value indicating whether body has contact response.
        /// </summary>
        /// <value><c>true</c> if [has contact response]; otherwise, <c>false</c>.</value>
        bool HasContactResponse { get; }

        /// <summary>
        /// Gets a value between 0 and 1 (0..1) if this object participates in a simulation-island (igonore objects that have beem deactivated, either automatically or explicitly).
        /// </summary>
        /// <value>The hit fraction.</value>
        float HitFraction { get; set; }

        /// <summary>
        /// Gets or sets the interpolation angular velocity.
        /// </summary>
        /// <value>The interpolation angular velocity.</value>
        Vector3 InterpolationAngularVelocity { get; set; }

        /// <summary>
        /// Gets or sets the interpolation linear velocity.
        /// </summary>
        /// <value>The interpolation linear velocity.</value>
        Vector3 InterpolationLinearVelocity { get; set; }

        /// <summary>
        /// Gets or sets the interpolation world transform.
        /// </summary>
        /// <value>The interpolation world transform.</value>
        Matrix InterpolationWorldTransform { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        bool IsActive { get; }

        /// <summary>
        /// Gets or sets the index of the island.
        /// </summary>
        /// <value>The index of the island.</value>
        int IslandTag { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is kinematic.
        /// </summary>
        /// <value><c>true</c> if this instance is kinematic; otherwise, <c>false</c>.</value>
        bool IsKinematicObject { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is static.
        /// </summary>
        /// <value><c>true</c> if this instance is static; otherwise, <c>false</c>.</value>
        bool IsStaticObject { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is static or kinematic.
        /// </summary>
        /// <value><c>true</c> if this instance is static or kinematic; otherwise, <c>false</c>.</value>
        bool IsStaticOrKinematicObject { get; }

        /// <summary>
        /// Gets or sets the rolling friction.
        /// </summary>
        /// <value>The rolling friction.</value>
        float RollingFriction { get; set; }

        /// <summary>
        /// Gets or sets the spinning friction.
        /// </summary>
        /// <value>The spinning friction.</value>
        float SpinningFriction { get; set; }

        /// <summary>
        /// Gets or sets the collision filter group.
        /// </summary>
        CollisionCategory3D CollisionCategories { get; set; }

        /// <summary>
        /// Gets or sets the collision filter mask.
        /// </summary>
        CollisionCategory3D MaskBits { get; set; }

        /// <summary>
        /// Adds the collider shape.
        /// </summary>
        /// <param name="shape">The shape.</param>
        void AddColliderShape(IColliderShape3D shape);

        /// <summary>
        /// Removes the collider shape.
        /// </summary>
        /// <param name="shape">The shape.</param>
        void RemoveColliderShape(IColliderShape3D shape);

        /// <summary>
        /// Gets the collider shape by index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The collider shape.</returns>
        IColliderShape3D GetColliderShapeByIndex(int index);

        /// <summary>
        /// Sets the transform.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="orientation">The orientation.</param>
        /// <param name="scale">The scale.</param>
        void SetTransform(Vector3 position, Quaternion orientation, Vector3 scale);

        /// <summary>
        /// Collects the contacts of this body into a store.
        /// </summary>
        /// <param name="store">The store.</param>
        void ContactTest(ICollisionInfoStore3D store);

        /// <summary>
        /// Collects the contacts between this body and another body into a store.
        /// </summary>
        /// <param name="otherBody">The other body.</param>
        /// <param name="store">The store.</param>
        void ContactPairTest(IPhysicBody3D otherBody, ICollisionInfoStore3D store);
    }
}
