using System;
using System.Collections.Generic;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// The 3D physics simulation.
    /// </summary>
    public interface ISimulation3D : IPausable, IDisposable
    {
        /// <summary>
        /// Gets or sets the gravity.
        /// </summary>
        /// <value>
        /// The gravity.
        /// </value>
        Vector3 Gravity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [apply speculative contact restitution].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [apply speculative contact restitution]; otherwise, <c>false</c>.
        /// </value>
        bool ApplySpeculativeContactRestitution { get; set; }

        /// <summary>
        /// Gets or sets the world scale.
        /// </summary>
        /// <value>
        /// The world scale.
        /// </value>
        float WorldScale { get; set; }

        /// <summary>
        /// Gets or sets the maximum sub steps.
        /// </summary>
        /// <value>
        /// The maximum sub steps.
        /// </value>
        int MaxSubSteps { get; set; }

        /// <summary>
        /// Gets or sets the length of the fixed time step.
        /// </summary>
        /// <value>
        /// The length of the fixed time step.
        /// </value>
        float FixedTimeStep { get; set; }

        /// <summary>
        /// Gets the internal world.
        /// </summary>
        /// <value>
        /// The internal world.
        /// </value>
        object InternalWorld { get; }

        /// <summary>
        /// Gets or sets the debug draw flags.
        /// </summary>
        /// <value>
        /// The debug draw flags.
        /// </value>
        DebugDrawFlags DrawFlags { get; set; }

        /// <summary>
        /// Occurs after each physic step.
        /// </summary>
        event EventHandler OnPhysicStep;

        /// <summary>
        /// Creates the collider shape.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="param">The parameters for create the collider.</param>
        /// <returns>Type of collider shape.</returns>
        T CreateColliderShape<T>(params object[] param)
            where T : IColliderShape3D;

        /// <summary>
        /// Creates the joint.
        /// </summary>
        /// <param name="jointDef">The joint def.</param>
        /// <returns>The result.</returns>
        T CreateJoint<T, J>(J jointDef)
            where T : IJoint3D
            where J : JointDef3D<T>;

        /// <summary>
        /// Removes the specific joint.
        /// </summary>
        /// <param name="joint">Joint to remove.</param>
        void RemoveJoint(IJoint3D joint);

        /// <summary>
        /// Creates the physic body.
        /// </summary>
        /// <param name="bodyDef">The body def.</param>
        /// <returns>The result.</returns>
        T CreatePhysicBody<T, J>(J bodyDef)
            where T : IPhysicBody3D
            where J : PhysicBodyDef3D<T>;

        /// <summary>
        /// Adds a new physic body.
        /// </summary>
        /// <param name="body">Body to add.</param>
        void AddPhysicBody(IPhysicBody3D body);

        /// <summary>
        /// Removes a physic body.
        /// </summary>
        /// <param name="body">Body to remove.</param>
        void RemovePhysicBody(IPhysicBody3D body);

        /// <summary>
        /// Creates a physic action.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="param">The parameters for create the action.</param>
        /// <returns>New <see cref="IPhysicAction3D"/>.</returns>
        T CreatePhysicAction<T>(params object[] param)
            where T : IPhysicAction3D;

        /// <summary>
        /// Removes a physic action.
        /// </summary>
        /// <param name="physicAction">Physic action to remove.</param>
        void RemovePhysicAction(IPhysicAction3D physicAction);

        /// <summary>
        /// Casts a ray between two points and returns the closest hit.
        /// </summary>
        /// <param name="from">The from.</param>
        /// <param name="to">The to.</param>
        /// <param name="filterMask">The filter mask.</param>
        /// <returns>The result.</returns>
        HitResult3D RayCast(ref Vector3 from, ref Vector3 to, CollisionCategory3D filterMask = CollisionCategory3D.All);

        /// <summary>
        /// Casts a ray between two points and adds every hit to the output list.
        /// </summary>
        /// <param name="from">The from.</param>
        /// <param name="to">The to.</param>
        /// <param name="resultsOutput">The results output.</param>
        /// <param name="filterMask">The filter mask.</param>
        void RayCastAll(ref Vector3 from, ref Vector3 to, IList<HitResult3D> resultsOutput, CollisionCategory3D filterMask = CollisionCategory3D.All);

        /// <summary>
        /// Casts a ray up to a distance and returns the closest hit.
        /// </summary>
        /// <param name="ray">The ray.</param>
        /// <param name="rayDistance">The ray distance.</param>
        /// <param name="filterMask">The filter mask.</param>
        /// <returns>The result.</returns>
        HitResult3D RayCast(ref Ray ray, float rayDistance, CollisionCategory3D filterMask = CollisionCategory3D.All);

        /// <summary>
        /// Casts a ray up to a distance and adds every hit to the output list.
        /// </summary>
        /// <param name="ray">The ray.</param>
        /// <param name="rayDistance">The ray distance.</param>
        /// <param name="resultsOutput">The results output.</param>
        /// <param name="filterMask">The filter mask.</param>
        void RayCastAll(ref Ray ray, float rayDistance, IList<HitResult3D> resultsOutput, CollisionCategory3D filterMask = CollisionCategory3D.All);

        /// <summary>
        /// Sweeps a convex shape between two transforms and returns the closest hit.
        /// </summary>
        /// <param name="colliderShape">The collider shape.</param>
        /// <param name="from">The from.</param>
        /// <param name="to">The to.</param>
        /// <param name="filterMask">The filter mask.</param>
        /// <returns>The result.</returns>
        HitResult3D ConvexSweepTest(IColliderShape3D colliderShape, Matrix from, Matrix to, CollisionCategory3D filterMask = CollisionCategory3D.All);

        /// <summary>
        /// Sweeps a convex shape between two transforms and adds every hit to the output list.
        /// </summary>
        /// <param name="colliderShape">The collider shape.</param>
        /// <param name="from">The from.</param>
        /// <param name="to">The to.</param>
        /// <param name="resultsOutput">The results output.</param>
        /// <param name="filterMask">The filter mask.</param>
        void ConvexSweepTestAll(IColliderShape3D colliderShape, Matrix from, Matrix to, IList<HitResult3D> resultsOutput, CollisionCategory3D filterMask = CollisionCategory3D.All);

        /// <summary>
        /// Detects if a given position is inside of the collider.
        /// </summary>
        /// <param name="physicBody">Physic body to check.</param>
        /// <param name="position">Position to check.</param>
        /// <returns>A value indicating if the position is inside of the collider.</returns>
        bool PointTest(IPhysicBody3D physicBody, Vector3 position);

        /// <summary>
        /// Detects if a given position is inside of the shape.
        /// </summary>
        /// <param name="shape">Shape to check.</param>
        /// <param name="position">Position to check.</param>
        /// <returns>A value indicating if the position is inside of the shape.</returns>
        bool PointTest(IColliderShape3D shape, Vector3 position);

        /// <summary>
        /// Detects collision pairs with the specified physic body.
        /// </summary>
        /// <param name="physicBody">Physic body to check.</param>
        /// <param name="collisionStore">The collision store.</param>
        void ContactTest(IPhysicBody3D physicBody, ICollisionInfoStore3D collisionStore);

        /// <summary>
        /// Detects collision pairs between two specific bodies.
        /// </summary>
        /// <param name="physicBodyA">First body to check.</param>
        /// <param name="physicBodyB">Second body to check.</param>
        /// <param name="collisionStore">The collision store.</param>
        void ContactPairTest(IPhysicBody3D physicBodyA, IPhysicBody3D physicBodyB, ICollisionInfoStore3D collisionStore);

        /// <summary>
        /// Advances the Simulation
        /// </summary>
        /// <param name="gameTime">Time elapsed</param>
        void Step(TimeSpan gameTime);

        /// <summary>
        /// Draws the debug view through the debug draw set with SetDebugDraw.
        /// </summary>
        void DebugDraw();

        /// <summary>
        /// Sets the debug draw.
        /// </summary>
        /// <param name="debugDraw">The debug draw.</param>
        void SetDebugDraw(ISimulationDebugDraw3D debugDraw);
    }
}
