using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A rigid body of the 3D simulation.
    /// </summary>
    public interface IRigidBody3D : IPhysicBody3D
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        RigidBodyType3D Type { get; set; }

        /// <summary>
        /// Gets or sets the mass.
        /// </summary>
        float Mass { get; set; }

        /// <summary>
        /// Gets or sets the rigid body flags.
        /// </summary>
        RigidBody3DFlags RigidBodyFlags { get; set; }

        /// <summary>
        /// Gets or sets the gravity.
        /// </summary>
        Vector3 Gravity { get; set; }

        /// <summary>
        /// Gets the linear damping.
        /// </summary>
        float LinearDamping { get; }

        /// <summary>
        /// Gets the angular damping.
        /// </summary>
        float AngularDamping { get; }

        /// <summary>
        /// Gets the linear sleeping threshold.
        /// </summary>
        float LinearSleepingThreshold { get; }

        /// <summary>
        /// Gets the angular sleeping threshold.
        /// </summary>
        float AngularSleepingThreshold { get; }

        /// <summary>
        /// Gets or sets the linear factor.
        /// </summary>
        Vector3 LinearFactor { get; set; }

        /// <summary>
        /// Gets or sets the linear velocity.
        /// </summary>
        Vector3 LinearVelocity { get; set; }

        /// <summary>
        /// Gets or sets the angular velocity.
        /// </summary>
        Vector3 AngularVelocity { get; set; }

        /// <summary>
        /// Gets the inv mass.
        /// </summary>
        float InvMass { get; }

        /// <summary>
        /// Gets the inv inertia tensor world.
        /// </summary>
        Matrix InvInertiaTensorWorld { get; }

        /// <summary>
        /// Gets or sets the center of mass transform.
        /// </summary>
        Matrix CenterOfMassTransform { get; set; }

        /// <summary>
        /// Gets the center of mass position.
        /// </summary>
        Vector3 CenterOfMassPosition { get; }

        /// <summary>
        /// Gets the total force.
        /// </summary>
        Vector3 TotalForce { get; }

        /// <summary>
        /// Gets the total torque.
        /// </summary>
        Vector3 TotalTorque { get; }

        /// <summary>
        /// Gets or sets the inv inertia diag local.
        /// </summary>
        Vector3 InvInertiaDiagLocal { get; set; }

        /// <summary>
        /// Gets the orientation.
        /// </summary>
        Quaternion Orientation { get; }

        /// <summary>
        /// Gets the aabb.
        /// </summary>
        BoundingBox Aabb { get; }

        /// <summary>
        /// Gets or sets the angular factor.
        /// </summary>
        Vector3 AngularFactor { get; set; }

        /// <summary>
        /// Gets the local inertia.
        /// </summary>
        Vector3 LocalInertia { get; }

        /// <summary>
        /// Gets a value indicating whether is in world.
        /// </summary>
        bool IsInWorld { get; }

        /// <summary>
        /// Sets the mass properties of the body directly.
        /// </summary>
        /// <param name="mass">The mass.</param>
        /// <param name="inertia">The inertia.</param>
        void ResetMassProperty(float mass, Vector3 inertia);

        /// <summary>
        /// Wakes the body up.
        /// </summary>
        void WakeUp();

        /// <summary>
        /// Applies the gravity.
        /// </summary>
        void ApplyGravity();

        /// <summary>
        /// Applies the damping.
        /// </summary>
        /// <param name="step">The step.</param>
        void ApplyDamping(float step);

        /// <summary>
        /// Integrates the velocities.
        /// </summary>
        /// <param name="step">The step.</param>
        void IntegrateVelocities(float step);

        /// <summary>
        /// Applies the central force.
        /// </summary>
        /// <param name="force">The force.</param>
        void ApplyCentralForce(Vector3 force);

        /// <summary>
        /// Applies the torque.
        /// </summary>
        /// <param name="torque">The torque.</param>
        void ApplyTorque(Vector3 torque);

        /// <summary>
        /// Applies the force.
        /// </summary>
        /// <param name="force">The force.</param>
        /// <param name="relativePosition">The relative position.</param>
        void ApplyForce(Vector3 force, Vector3 relativePosition);

        /// <summary>
        /// Applies the central impulse.
        /// </summary>
        /// <param name="impulse">The impulse.</param>
        void ApplyCentralImpulse(Vector3 impulse);

        /// <summary>
        /// Applies the torque impulse.
        /// </summary>
        /// <param name="torque">The torque.</param>
        void ApplyTorqueImpulse(Vector3 torque);

        /// <summary>
        /// Applies the impulse.
        /// </summary>
        /// <param name="impulse">The impulse.</param>
        /// <param name="relativePosition">The relative position.</param>
        void ApplyImpulse(Vector3 impulse, Vector3 relativePosition);

        /// <summary>
        /// Clears the forces.
        /// </summary>
        void ClearForces();

        /// <summary>
        /// Updates the inertia tensor.
        /// </summary>
        void UpdateInertiaTensor();

        /// <summary>
        /// Gets the velocity in local point.
        /// </summary>
        /// <param name="relativePosition">The relative position.</param>
        /// <returns>The result.</returns>
        Vector3 GetVelocityInLocalPoint(Vector3 relativePosition);

        /// <summary>
        /// Computes the impulse denominator.
        /// </summary>
        /// <param name="pos">The pos.</param>
        /// <param name="normal">The normal.</param>
        /// <returns>The result.</returns>
        float ComputeImpulseDenominator(Vector3 pos, Vector3 normal);

        /// <summary>
        /// Computes the angular impulse denominator.
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <returns>The result.</returns>
        float ComputeAngularImpulseDenominator(Vector3 axis);

        /// <summary>
        /// Updates the deactivation.
        /// </summary>
        /// <param name="step">The step.</param>
        void UpdateDeactivation(float step);

        /// <summary>
        /// Determines whether the body wants to sleep.
        /// </summary>
        /// <returns>The result.</returns>
        bool WantsSleeping();

        /// <summary>
        /// Computes the gyroscopic impulse implicit world.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <returns>The result.</returns>
        Vector3 ComputeGyroscopicImpulseImplicit_World(float step);

        /// <summary>
        /// Computes the gyroscopic impulse implicit body.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <returns>The result.</returns>
        Vector3 ComputeGyroscopicImpulseImplicit_Body(float step);

        /// <summary>
        /// Computes the gyroscopic force explicit.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <returns>The result.</returns>
        Vector3 ComputeGyroscopicForceExplicit(float step);

        /// <summary>
        /// Sets the damping.
        /// </summary>
        /// <param name="linearDamping">The linear damping.</param>
        /// <param name="angularDamping">The angular damping.</param>
        void SetDamping(float linearDamping, float angularDamping);

        /// <summary>
        /// Sets the sleeping thresholds.
        /// </summary>
        /// <param name="linear">The linear.</param>
        /// <param name="angular">The angular.</param>
        void SetSleepingThresholds(float linear, float angular);
    }
}
