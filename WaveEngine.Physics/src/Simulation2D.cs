namespace WaveEngine.Physics
{
    using FarseerPhysics.Dynamics.Joints;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WaveEngine.Common.Math;
    using Math = System.Math;

    /// <summary>
    /// Simulation2D class.
    /// </summary>
    public sealed class Simulation2D
    {
        /// <summary>
        /// Status of the simulation.
        /// </summary>
        private SimulationStatusEnum status;

        /// <summary>
        /// The world in which physics simulation occurs
        /// </summary>
        internal FarseerPhysics.Dynamics.World World;

        /// <summary>
        /// Initializes a new instance of the <see cref="Simulation2D"/> class.
        /// </summary>
        public Simulation2D()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the gravity.
        /// </summary>
        /// <value>
        /// The gravity.
        /// </value>
        public Vector2 Gravity
        {
            get
            {
                // Before CreatePhysicsWorld, World is null, so reading or writing gravity fails.
                return this.World.Gravity;
            }

            set
            {
                this.World.Gravity = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow sleep.
        /// </summary>
        public bool AllowSleep
        {
            get
            {
                // This and the iteration counts below are Farseer's static Settings. Setting any
                // of them here changes every simulation in the process, not just this instance.
                return FarseerPhysics.Settings.AllowSleep;
            }

            set
            {
                FarseerPhysics.Settings.AllowSleep = value;
            }
        }

        /// <summary>
        /// Gets or sets the velocity iterations.
        /// </summary>
        public int VelocityIterations
        {
            get
            {
                return FarseerPhysics.Settings.VelocityIterations;
            }

            set
            {
                FarseerPhysics.Settings.VelocityIterations = value;
            }
        }

        /// <summary>
        /// Gets or sets the position iterations.
        /// </summary>
        public int PositionIterations
        {
            get
            {
                return FarseerPhysics.Settings.PositionIterations;
            }

            set
            {
                FarseerPhysics.Settings.PositionIterations = value;
            }
        }

        /// <summary>
        /// Gets or sets the TOI velocity iterations.
        /// </summary>
        public int TOIVelocityIterations
        {
            get
            {
                return FarseerPhysics.Settings.TOIVelocityIterations;
            }

            set
            {
                FarseerPhysics.Settings.TOIVelocityIterations = value;
            }
        }

        /// <summary>
        /// Gets or sets the TOI position iterations.
        /// </summary>
        public int TOIPositionIterations
        {
            get
            {
                return FarseerPhysics.Settings.TOIPositionIterations;
            }

            set
            {
                FarseerPhysics.Settings.TOIPositionIterations = value;
            }
        }

        /// <summary>
        /// Gets the status of simulation.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public SimulationStatusEnum Status
        {
            get
            {
                return this.status;
            }

            internal set
            {
                this.status = value;
            }
        }

        /// <summary>
        /// Creates the physics world.
        /// </summary>
        public void CreatePhysicsWorld()
        {
            // Positive Y points down here, so gravity pulls toward larger Y. Calling this again
            // replaces the world; bodies and joints made in the old world are not carried over.
            this.World = new FarseerPhysics.Dynamics.World(new Vector2(0.0f, 9.8f));

            // A new world always starts in the Running state.
            this.status = SimulationStatusEnum.Running;
        }

        /// <summary>
        /// Creates the physic rectangle.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="origin">The origin.</param>
        /// <param name="rotation">The rotation.</param>
        /// <returns> A physic rectangle </returns>
        public PhysicsBody2D CreateRectangle(Vector2 position, float width, float height, Vector2 origin, float rotation)
        {
            var shape = new PhysicsShape(ShapeType.Rectangle, width, height, rotation, origin.X, origin.Y);
            var body2D = new PhysicsBody2D(this.World, shape, position);
            return body2D;
        }

        /// <summary>
        /// Creates the physic circle.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="origin">The origin.</param>
        /// <param name="rotation">The rotation.</param>
        /// <returns> A physic circle </returns>
        public PhysicsBody2D CreateCircle(Vector2 position, float radius, Vector2 origin, float rotation)
        {
            var shape = new PhysicsShape(ShapeType.Circle, radius, origin.X, origin.Y, rotation);
            var body2D = new PhysicsBody2D(this.World, shape, position);
            return body2D;
        }

        /// <summary>
        /// Creates the physic ellipse.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="xRadius">The x radius.</param>
        /// <param name="yRadius">The y radius.</param>
        /// <param name="edge">The number of edge.</param>
        /// <returns> A physic ellipse </returns>
        public PhysicsBody2D CreateEllipse(Vector2 position, float xRadius, float yRadius, int edge)
        {
            // This passes ShapeType.Rectangle, so the shape's kind comes from whichever
            // PhysicsShape constructor overload matches the (x radius, y radius, edge count)
            // arguments, not from this type value.
            var shape = new PhysicsShape(ShapeType.Rectangle, xRadius, yRadius, edge);
            var body2D = new PhysicsBody2D(this.World, shape, position);
            return body2D;
        }

        /// <summary>
        /// Creates the physic polygon with a vertices list.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="vertices">The vertices.</param>
        /// <returns> A physic polygon </returns>
        public PhysicsBody2D CreatePolygon(Vector2 position, IList<Vector2> vertices)
        {
            // The same applies here: ShapeType.Rectangle is passed with a vertex list, and the
            // vertex-list overload is what decides the result.
            var shape = new PhysicsShape(ShapeType.Rectangle, vertices);
            var body2D = new PhysicsBody2D(this.World, shape, position);
            return body2D;
        }

        /// <summary>
        /// Creates the physic polygon with texture bounds.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="textureData">The texture data.</param>
        /// <param name="textureWidth">Width of the texture.</param>
        /// <param name="xScale">The x scale.</param>
        /// <param name="yScale">The y scale.</param>
        /// <returns> A physic polygon from a texture</returns>
        public PhysicsBody2D CreatePolygonFromTexture(Vector2 position, bool[] textureData, int textureWidth, float xScale, float yScale)
        {
            // textureData is read as rows of textureWidth entries, one per pixel, where true marks
            // a solid pixel.
            var shape = new PhysicsShape(ShapeType.Texture, textureData, textureWidth, xScale, yScale);
            var body2D = new PhysicsBody2D(this.World, shape, position);
            return body2D;
        }

        /// <summary>
        /// Removes the rigid body.
        /// </summary>
        /// <param name="physicsBody">The physics body.</param>
        public void RemoveRigidBody(PhysicsBody2D physicsBody)
        {
            physicsBody.Remove(this.World);
        }

        #region Joints

        /// <summary>
        /// Creates a revolute joint.
        /// </summary>
        /// <param name="bodyA">The first body.</param>
        /// <param name="bodyB">The second body.</param>
        /// <param name="localAnchorA">Local anchor of bodyA.</param>
        /// <param name="localAnchorB">Local anchor of bodyB.</param>
        /// <returns> A revolute joint.</returns>
        public PhysicsJoint2D CreateRevoluteJoint(PhysicsBody2D bodyA, PhysicsBody2D bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            return this.CreateRevoluteJoint(bodyA, bodyB, localAnchorA, localAnchorB, float.MaxValue);
        }

        /// <summary>
        /// Creates a revolute joint.
        /// </summary>
        /// <param name="bodyA">The first body.</param>
        /// <param name="bodyB">The second body.</param>
        /// <param name="localAnchorA">Local anchor of bodyA.</param>
        /// <param name="localAnchorB">Local anchor of bodyB.</param>
        /// <param name="breakpoint">The breakpoint.</param>
        /// <returns> A revolute joint.</returns>
        public PhysicsJoint2D CreateRevoluteJoint(PhysicsBody2D bodyA, PhysicsBody2D bodyB, Vector2 localAnchorA, Vector2 localAnchorB, float breakpoint)
        {
            // Called with no breakpoint argument, the overload above passes float.MaxValue, so the
            // joint never breaks.
            return new PhysicsJoint2D(JointType2D.Revolute, bodyA, bodyB, this, localAnchorA, localAnchorB) { BreakPoint = breakpoint };
        }

        /// <summary>
        /// Creates a fixed joint.
        /// </summary>
        /// <param name="bodyA">The first body.</param>
        /// <param name="bodyB">The second body.</param>
        /// <returns> A fixed joint.</returns>
        public PhysicsJoint2D CreateFixedJoint(PhysicsBody2D bodyA, PhysicsBody2D bodyB)
        {
            // Always created with a breakpoint of float.MaxValue, because no overload here takes
            // one.
            var result = new PhysicsJoint2D(JointType2D.Fixed, bodyA, bodyB, this);
            return result;
        }

        /// <summary>
        /// Creates a distance joint.
        /// </summary>
        /// <param name="bodyA">The first body.</param>
        /// <param name="bodyB">The second body.</param>
        /// <param name="localAnchorA">Local anchor of bodyA.</param>
        /// <param name="localAnchorB">Local anchor of bodyB.</param>
        /// <returns>A distance joint</returns>
        public PhysicsJoint2D CreateDistanceJoint(PhysicsBody2D bodyA, PhysicsBody2D bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            return this.CreateDistanceJoint(bodyA, bodyB, localAnchorA, localAnchorB, float.MaxValue);
        }

        /// <summary>
        /// Creates a distance joint.
        /// </summary>
        /// <param name="bodyA">The first body.</param>
        /// <param name="bodyB">The second body.</param>
        /// <param name="localAnchorA">Local anchor of bodyA.</param>
        /// <param name="localAnchorB">Local anchor of bodyB.</param>
        /// <param name="breakpoint">The breakpoint.</param>
        /// <returns>A distance joint</returns>
        public PhysicsJoint2D CreateDistanceJoint(PhysicsBody2D bodyA, PhysicsBody2D bodyB, Vector2 localAnchorA, Vector2 localAnchorB, float breakpoint)
        {
            return new PhysicsJoint2D(JointType2D.Distance, bodyA, bodyB, this, localAnchorA, localAnchorB) { BreakPoint = breakpoint };
        }

        /// <summary>
        /// Creates the angle joint.
        /// </summary>
        /// <param name="bodyA">The first body.</param>
        /// <param name="bodyB">The second body.</param>
        /// <returns>An angle joint.</returns>
        public PhysicsJoint2D CreateAngleJoint(PhysicsBody2D bodyA, PhysicsBody2D bodyB)
        {
            return this.CreateAngleJoint(bodyA, bodyB, float.MaxValue);
        }

        /// <summary>
        /// Creates the angle joint.
        /// </summary>
        /// <param name="bodyA">The first body.</param>
        /// <param name="bodyB">The second body.</param>
        /// <param name="breakpoint">The breakpoint.</param>
        /// <returns>An angle joint.</returns>
        public PhysicsJoint2D CreateAngleJoint(PhysicsBody2D bodyA, PhysicsBody2D bodyB, float breakpoint)
        {
            return new PhysicsJoint2D(JointType2D.Angle, bodyA, bodyB, this) { BreakPoint = breakpoint };
        }

        /// <summary>
        /// Creates a prismatic joint.
        /// </summary>
        /// <param name="bodyA">The first body.</param>
        /// <param name="bodyB">The second body.</param>
        /// <param name="localAnchorA">Local anchor of bodyA.</param>
        /// <param name="localAnchorB">Local anchor of bodyB.</param>
        /// <param name="axis">The axis.</param>
        /// <returns> A prismatic joint.</returns>
        public PhysicsJoint2D CreatePrismaticJoint(PhysicsBody2D bodyA, PhysicsBody2D bodyB, Vector2 localAnchorA, Vector2 localAnchorB, Vector2 axis)
        {
            // Always created with a breakpoint of float.MaxValue. The axis is normalized and its X
            // negated inside PhysicsJoint2D.
            var result = new PhysicsJoint2D(JointType2D.Prismatic, bodyA, bodyB, this, localAnchorA, localAnchorB, axis);
            return result;
        }

        /// <summary>
        /// Creates the fixed mouse joint from a body.
        /// </summary>
        /// <param name="bodyA">The body.</param>
        /// <param name="worldAnchor">The world anchor.</param>
        /// <param name="breakpoint">The breakpoint.</param>
        /// <returns>A joint</returns>
        public PhysicsJoint2D CreateFixedMouseJoint(PhysicsBody2D bodyA, Vector2 worldAnchor, float breakpoint)
        {
            // bodyA is passed twice only to satisfy the non-null check on bodyB; the mouse joint
            // itself uses only bodyA.
            return new PhysicsJoint2D(JointType2D.FixedMouseJoint, bodyA, bodyA, this, worldAnchor) { BreakPoint = breakpoint };
        }

        /// <summary>
        /// Removes the joint.
        /// </summary>
        /// <param name="physicJoint2D">The physics joint2D.</param>
        public void RemoveJoint(PhysicsJoint2D physicJoint2D)
        {
            // Does not clear PhysicJoint on the wrapper. Setting properties on the wrapper after
            // removal still reaches the removed Farseer joint.
            if (physicJoint2D.PhysicJoint != null)
            {
                this.World.RemoveJoint(physicJoint2D.PhysicJoint);
            }
        }
        #endregion Joints

        /// <summary>
        /// Pauses the simulation
        /// </summary>
        public void Pause()
        {
            this.Status = SimulationStatusEnum.Paused;
        }

        /// <summary>
        /// Resume the simulation
        /// </summary>
        public void Resume()
        {
            this.Status = SimulationStatusEnum.Running;
        }

        /// <summary>
        /// Update the physic step
        /// </summary>
        /// <param name="gameTime">The Game Time.</param>
        public void Update(TimeSpan gameTime)
        {
            // A paused simulation does not advance; bodies stay where they are until Resume.
            if (this.status == SimulationStatusEnum.Running)
            {
                // The step is capped at 0.0166 seconds. A 50 ms frame advances the world by only
                // 0.0166 s, so the simulation runs slower than real time when frames are long,
                // instead of taking one large, unstable step. A zero TimeSpan still calls Step,
                // with a step of 0.
                this.World.Step(Math.Min((float)gameTime.TotalSeconds, 0.0166f));
            }
        }

        /// <summary>
        /// Destroys the physic world.
        /// </summary>
        public void DestroyWorld()
        {
        }
    }
}
