using System;
using System.Collections.Generic;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Serialization;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// Simulation
    /// </summary>
    public interface ISimulation2D : IPausable, IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="ISimulation2D"/> is locked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if locked; otherwise, <c>false</c>.
        /// </value>
        bool IsLocked { get; }

        /// <summary>
        /// Gets or sets the gravity.
        /// </summary>
        /// <value>
        /// The gravity.
        /// </value>
        Vector2 Gravity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow sleeping].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow sleeping]; otherwise, <c>false</c>.
        /// </value>
        bool AllowSleeping { get; set; }

        /// <summary>
        /// Gets or sets the world scale.
        /// </summary>
        /// <value>
        /// The world scale.
        /// </value>
        /// <remarks>Physical values shouldn't be smaller than 0.1 or larger than 10</remarks>
        float WorldScale { get; set; }

        /// <summary>
        /// Gets or sets the velocity iterations.
        /// </summary>
        /// <value>
        /// The velocity iterations.
        /// </value>
        int VelocityIterations { get; set; }

        /// <summary>
        /// Gets or sets the position iterations.
        /// </summary>
        /// <value>
        /// The position iterations.
        /// </value>
        int PositionIterations { get; set; }

        /// <summary>
        /// Gets the intern world.
        /// </summary>
        /// <value>
        /// The intern world.
        /// </value>
        object InternWorld { get; }

        /// <summary>
        /// Gets or sets the draw flags.
        /// </summary>
        /// <value>
        /// The draw flags.
        /// </value>
        DebugDrawFlags DrawFlags { get; set; }

        /// <summary>
        /// Occurs when [begin collision].
        /// </summary>
        event ContactDelegate BeginCollision;

        /// <summary>
        /// Occurs when [end collision].
        /// </summary>
        event ContactDelegate EndCollision;

        /// <summary>
        /// Gets the collision list.
        /// </summary>
        /// <value>
        /// The collision list.
        /// </value>
        IEnumerable<ICollisionInfo2D> CollisionList { get; }

        /// <summary>
        /// Gets the world static body.
        /// </summary>
        /// <value>
        /// The world static body.
        /// </value>
        IRigidBody2D WorldStaticBody { get; }

        /// <summary>
        /// Occurs when [on physic step].
        /// </summary>
        event EventHandler OnPhysicStep;

        /// <summary>
        /// Creates the rigid body.
        /// </summary>
        /// <param name="bodyDef">The body definition.</param>
        /// <returns>Rigid body</returns>
        IRigidBody2D CreateRigidBody(RigidBodyDef2D bodyDef);

        /// <summary>
        /// Removes the rigid body.
        /// </summary>
        /// <param name="body">The body.</param>
        void RemoveRigidBody(IRigidBody2D body);

        /// <summary>
        /// Creates the collider shape.
        /// </summary>
        /// <typeparam name="T">Collider Shape 2D type</typeparam>
        /// <returns>Generic collider</returns>
        T CreateColliderShape<T>() where T : IColliderShape2D;

        /// <summary>
        /// Creates the joint.
        /// </summary>
        /// <typeparam name="T">Type joint 2D</typeparam>
        /// <typeparam name="J">Type Joint definition</typeparam>
        /// <param name="jointDef">The joint definition.</param>
        /// <returns>Joint 2D</returns>
        T CreateJoint<T, J>(J jointDef)
            where T : IJoint2D
            where J : JointDef2D<T>;

        /// <summary>
        /// Removes the joint.
        /// </summary>
        /// <param name="joint">The joint.</param>
        void RemoveJoint(IJoint2D joint);

        /// <summary>
        /// Steps the specified game time.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        void Step(TimeSpan gameTime);

        /// <summary>
        /// Sets the debug draw.
        /// </summary>
        /// <param name="debugDraw">The debug draw.</param>
        void SetDebugDraw(ISimulationDebugDraw2D debugDraw);

        /// <summary>
        /// Debugs the draw.
        /// </summary>
        void DebugDraw();
    }

    /// <summary>
    /// The simulation debug draw type
    /// </summary>
    public interface ISimulationDebugDraw2D
    {
        /// <summary>
        /// Draws the circle.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="color">The color.</param>
        void DrawCircle(Vector2 center, float radius, Graphics.Color color);

        /// <summary>
        /// Draws the polygon.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        /// <param name="color">The color.</param>
        void DrawPolygon(Vector2[] vertices, Graphics.Color color);

        /// <summary>
        /// Draws the segment.
        /// </summary>
        /// <param name="p1">The first point.</param>
        /// <param name="p2">The second point.</param>
        /// <param name="color">The color.</param>
        void DrawSegment(Vector2 p1, Vector2 p2, Graphics.Color color);

        /// <summary>
        /// Draws the solid circle.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="axis">The axis.</param>
        /// <param name="color">The color.</param>
        void DrawSolidCircle(Vector2 center, float radius, Vector2 axis, Graphics.Color color);

        /// <summary>
        /// Draws the solid polygon.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        /// <param name="color">The color.</param>
        void DrawSolidPolygon(Vector2[] vertices, Graphics.Color color);

        /// <summary>
        /// Draws the transform.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="angle">The angle.</param>
        void DrawTransform(Vector2 position, float angle);
    }
}
