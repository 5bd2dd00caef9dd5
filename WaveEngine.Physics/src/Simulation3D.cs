using System;
using WaveEngine.Common.Math;
using BEPUphysics;
using BEPUphysics.Materials;

namespace WaveEngine.Physics
{
    /// <summary>
    /// Simulation class for 3D
    /// </summary>
    public sealed class Simulation3D
    {
        /// <summary>
        /// This stays null until CreatePhysicsWorld runs. Every member except RemoveJoint
        /// dereferences it without a check.
        /// </summary>
        internal Space Space;

        /// <summary>
        /// Gets or sets simulation gravity.
        /// </summary>
        public Vector3 Gravity
        {
            get
            {
                return this.Space.ForceUpdater.Gravity;
            }

            set
            {
                this.Space.ForceUpdater.Gravity = value;
            }
        }

        /// <summary>
        /// Get or set the maximum iteration limit used by the solver.
        /// </summary>
        public int IterationLimit
        {
            get
            {
                return this.Space.Solver.IterationLimit;
            }

            set
            {
                this.Space.Solver.IterationLimit = value;
            }
        }

        /// <summary>
        /// Creates a new instance of Simulation3D
        /// </summary>
        public Simulation3D()
        {
        }

        /// <summary>
        /// Creates a physical world using BEPUphysics
        /// </summary>
        public void CreatePhysicsWorld()
        {
            // Calling this again replaces the space, and bodies already added to the previous
            // space are not carried over.
            this.Space = new Space();

            // Set simulation to 60 iterations per second.
            Space.TimeStepSettings.TimeStepDuration = 0.016666668f;
            
            // MaterialBlender is a static setting on MaterialManager, so this rule applies to
            // every BEPUphysics space in the process, not only this one. The pair takes the lower
            // friction and the higher bounciness. For example, friction values of 0.6 and 0.3 give
            // 0.3, and bounciness values of 0.1 and 0.8 give 0.8.
            MaterialManager.MaterialBlender = (Material materialA, Material materialB, out InteractionProperties properties) =>
            {
                properties.KineticFriction = MathHelper.Min(materialA.KineticFriction, materialB.KineticFriction);
                properties.StaticFriction = MathHelper.Min(materialA.StaticFriction, materialB.StaticFriction);
                properties.Bounciness = MathHelper.Max(materialA.Bounciness, materialB.Bounciness);
            };

            // Defines the number of cores for the platform.
            int availableCores = Environment.ProcessorCount;
            // On a single-core machine no threads are added and the space updates on the calling
            // thread. Otherwise one thread is added per logical processor, so 8 logical processors
            // give 8 threads.
            if (availableCores > 1)
            {
                for (int i = 0; i < availableCores; i++)
                {
                    Space.ThreadManager.AddThread();
                }
            }
        }

        /// <summary>
        /// Make a ray cast.
        /// </summary>
        /// <param name="ray">Ray to make a party cast.</param>
        /// <param name="rayHit">RayHit is used to return intersection.</param>
        /// <param name="body">Physics body intersected.</param>
        public void RayCast(Ray ray, out RayHit3D rayHit, out PhysicsBody3D body)
        {
            // When nothing is hit, the result keeps its default value, so rayHit is the default
            // hit data and body is null.
            RayCastResult result;
            this.Space.RayCast(ray, out result);

            rayHit = result.HitData;

            if (result.HitObject != null)
            {
                // The as cast yields null when the hit object's Tag is not a PhysicsBody3D, so a
                // non-null hit can still return a null body.
                body = result.HitObject.Tag as PhysicsBody3D;
            }
            else
            {
                body = null;
            }
        }

        /// <summary>
        /// Creates a physical body in the shape of a box
        /// </summary>
        /// <param name="position">Initial position</param>
        /// <param name="orientation">Initial orientation</param>
        /// <param name="size">Size of the box (width, height and length)</param>
        /// <returns>Dynamic physical body</returns>
        public PhysicsBody3D CreateBox(Vector3 position, Quaternion orientation, Vector3 size)
        {
            // The shape is created before the body so that the body is built from its dimensions.
            // Position and orientation are set before the entity is added to the space.
            PhysicsShape myPhysicsShape = new PhysicsShape(ShapeType.Box, size.X, size.Y, size.Z);
            var newPhysicsBody = new PhysicsBody3D(myPhysicsShape);
            newPhysicsBody.Position = position;
            newPhysicsBody.Orientation = orientation;
            Space.Add(newPhysicsBody.PhysicsEntity);
            return newPhysicsBody;
        }

        /// <summary>
        /// Creates a physical body in the shape of a sphere
        /// </summary>
        /// <param name="position">Initial position</param>
        /// <param name="radius">Radius</param>
        /// <returns>Dynamic physical body</returns>
        public PhysicsBody3D CreateSphere(Vector3 position, float radius)
        {
            PhysicsShape myPhysicsShape = new PhysicsShape(ShapeType.Sphere, radius);
            var newPhysicsBody = new PhysicsBody3D(myPhysicsShape);
            newPhysicsBody.Position = position;
            Space.Add(newPhysicsBody.PhysicsEntity);
            return newPhysicsBody;
        }

        /// <summary>
        /// Creates a physical body in the shape of a capsule
        /// </summary>
        /// <param name="position">Initial position</param>
        /// <param name="orientation">Initial orientation</param>
        /// <param name="length">Length in the straight line.</param>
        /// <param name="radius">Radius of the capsule</param>
        /// <returns>Dynamic physical body</returns>
        public PhysicsBody3D CreateCapsule(Vector3 position, Quaternion orientation, float length, float radius)
        {
            PhysicsShape myPhysicsShape = new PhysicsShape(ShapeType.Capsule, length, radius);
            var newPhysicsBody = new PhysicsBody3D(myPhysicsShape);
            newPhysicsBody.Position = position;
            newPhysicsBody.Orientation = orientation;
            Space.Add(newPhysicsBody.PhysicsEntity);
            return newPhysicsBody;
        }

        /// <summary>
        /// Creates a physical body in the shape of a cylinder
        /// </summary>
        /// <param name="position">Initial position</param>
        /// <param name="length">Length in the straight line.</param>
        /// <param name="radius">Radius</param>
        /// <returns>Dynamic physical body</returns>
        public PhysicsBody3D CreateCylinder(Vector3 position, float length, float radius)
        {
            PhysicsShape myPhysicsShape = new PhysicsShape(ShapeType.Cylinder, length, radius);
            var newPhysicsBody = new PhysicsBody3D(myPhysicsShape);
            newPhysicsBody.Position = position;
            Space.Add(newPhysicsBody.PhysicsEntity);
            return newPhysicsBody;
        }

        /// <summary>
        /// Creates a physical body in the shape of a cone
        /// </summary>
        /// <param name="position">Initial position</param>
        /// <param name="length">Length in the straight line.</param>
        /// <param name="radius">Radius</param>
        /// <returns>Dynamic physical body</returns>
        public PhysicsBody3D CreateCone(Vector3 position, float length, float radius)
        {
            PhysicsShape myPhysicsShape = new PhysicsShape(ShapeType.Cone, length, radius);
            var newPhysicsBody = new PhysicsBody3D(myPhysicsShape);
            newPhysicsBody.Position = position;
            Space.Add(newPhysicsBody.PhysicsEntity);
            return newPhysicsBody;
        }

        /// <summary>
        /// Creates a physical body of dynamical triangle mesh shape
        /// </summary>
        /// <param name="vertices">Vertices</param>
        /// <param name="indices">Indices</param>
        /// <param name="position">Initial position</param>
        /// <param name="orientation">Initial orientation</param>
        /// <param name="scale">Scale</param>
        /// <returns>Dynamic physical body</returns>
        public PhysicsBody3D CreateTriangleMesh(Vector3[] vertices, int[] indices, Vector3 position, Quaternion orientation, Vector3 scale)
        {
            PhysicsShape myPhysicsShape = new PhysicsShape(ShapeType.MobileMesh, vertices, indices, scale);
            var newPhysicsBody = new PhysicsBody3D(myPhysicsShape);
            // The offset to InternalCenter is rotated by the orientation and added to the
            // requested position. This places the mesh relative to the caller's origin rather than
            // the body's internal center.
            newPhysicsBody.Position = position + Vector3.Transform(newPhysicsBody.InternalCenter, orientation);
            newPhysicsBody.Orientation = orientation;
            Space.Add(newPhysicsBody.PhysicsEntity);
            return newPhysicsBody;
        }

        /// <summary>
        /// Creates a physical body of static triangle mesh shape
        /// </summary>
        /// <param name="vertices">Vertices</param>
        /// <param name="indices">Indices</param>
        /// <param name="position">Initial position</param>
        /// <param name="orientation">Initial orientation</param>
        /// <param name="scale">Scale</param>
        /// <returns>Static physical body</returns>
        public PhysicsBody3D CreateStaticMesh(Vector3[] vertices, int[] indices, Vector3 position, Quaternion orientation, Vector3 scale)
        {
            // Position and orientation go into the shape rather than onto the body, because a
            // static mesh is added to the space as a StaticCollidable and not as an entity.
            PhysicsShape myPhysicsShape = new PhysicsShape(ShapeType.StaticMesh, vertices, indices, position, orientation, scale);
            var newPhysicsBody = new PhysicsBody3D(myPhysicsShape);
            Space.Add(newPhysicsBody.StaticCollidable);
            return newPhysicsBody;
        }

        /// <summary>
        /// Create a connection between two bodies that does not allow any relative movement.
        /// </summary>
        /// <param name="bodyA">First entity to be constrained.</param>
        /// <param name="bodyB">Second entity attached to the constraint.</param>
        /// <returns>Physics Joint.</returns>
        /// <remarks>This prevents all motion with the exception of the constraint breaking due to large forces.</remarks>
        public PhysicsJoint3D CreateFixedJoint(PhysicsBody3D bodyA, PhysicsBody3D bodyB)
        {
            // The joint is built with this simulation passed in, and nothing is added to the space
            // here.
            PhysicsJoint3D newPhysicsJoint = new PhysicsJoint3D(JointType3D.Fixed, bodyA, bodyB, this);
            return newPhysicsJoint;
        }

        /// <summary>
        /// Create a constraint that tries to make two points on the entities match.
        /// </summary>
        /// <param name="bodyA">First entity to be constrained.</param>
        /// <param name="bodyB">Second entity attached to the constraint.</param>
        /// <param name="anchorLocation">The point in space around which the entities rotate, defined relative to the bodyA local frame.</param>
        /// <returns>Physics Joint.</returns>
        /// <remarks>This keeps the bodies from seperating without inhibiting their freedom to rotate.
        /// It is useful for constructing chains of entities attached to each other like limbs.</remarks>
        public PhysicsJoint3D CreateBallSocketJoint(PhysicsBody3D bodyA, PhysicsBody3D bodyB, Vector3 anchorLocation)
        {
            // The anchor is an offset added to bodyA's position without rotation. For example, a
            // body at (2,0,0) with an anchor of (0,1,0) gives a world anchor of (2,1,0).
            Vector3 anchor = bodyA.Position + anchorLocation;
            PhysicsJoint3D newPhysicsJoint = new PhysicsJoint3D(JointType3D.BallSocket, bodyA, bodyB, this, anchor);
            return newPhysicsJoint;
        }

        /// <summary>
        /// Creates a constraint like a ball socket but limited on one axis.
        /// </summary>
        /// <param name="bodyA">First entity to be constrained.</param>
        /// <param name="bodyB">Second entity attached to the constraint.</param>
        /// <param name="anchorLocation">Anchor point in space.</param>
        /// <param name="freeAxis">Axis which is axis of freedom.</param>
        /// <returns>Physics Joint.</returns>
        public PhysicsJoint3D CreateHingeJoint(PhysicsBody3D bodyA, PhysicsBody3D bodyB, Vector3 anchorLocation, Vector3 freeAxis)
        {
            // The axis is expressed in bodyA's frame and converted to a normalized world
            // direction. The anchor, by contrast, is only translated, so a rotated bodyA rotates
            // the axis but not the anchor offset.
            freeAxis = GetGlobalDirection(bodyA, freeAxis);
            anchorLocation = bodyA.Position + anchorLocation;

            PhysicsJoint3D newPhysicsJoint = new PhysicsJoint3D(JointType3D.Hinge, bodyA, bodyB, this, anchorLocation, freeAxis);
            return newPhysicsJoint;
        }

        /// <summary>
        /// Creates a constraint that allows relative translational motion between two bodies along an axis.
        /// </summary>
        /// <param name="bodyA">The first connected body.</param>
        /// <param name="bodyB">The second connected body.</param>
        /// <param name="lineAnchor">The position of the line in worldspace.</param>
        /// <param name="lineDirection">The direction of the line along which the bodies can move.</param>
        /// <param name="pointAnchor">Point defined on the second body's local space.</param>
        /// <returns>Physics Joint.</returns>
        /// <remarks>
        /// This is essentially the one dimensional case of a planar joint.  Motion along the line 
        /// as well as rotation is free, but other motions are inhibited.
        /// </remarks>
        public PhysicsJoint3D CreateLineSliderJoint(PhysicsBody3D bodyA, PhysicsBody3D bodyB, Vector3 lineAnchor, Vector3 lineDirection, Vector3 pointAnchor)
        {
            lineDirection = GetGlobalDirection(bodyA, lineDirection);
            lineAnchor = bodyA.Position + lineAnchor;
            // The point anchor is an offset from bodyB's position, while the line anchor is an
            // offset from bodyA's position.
            pointAnchor = bodyB.Position + pointAnchor;

            PhysicsJoint3D newPhysicsJoint = new PhysicsJoint3D(JointType3D.LineSlider, bodyA, bodyB, this, lineAnchor, lineDirection, pointAnchor);
            return newPhysicsJoint;
        }

        /// <summary>
        /// Creates a constraint that allows relative translational motion between two bodies on a specified plane.
        /// </summary>
        /// <param name="bodyA">The first connected body.</param>
        /// <param name="bodyB">The second connected body.</param>
        /// <param name="planeAnchor">Point on the plane in worldspace.</param>
        /// <param name="planeNormal">The normal of the plane.</param>
        /// <param name="xAxis">The local x axis attached to the plane.  Allows the slider to measure off distances along the plane.</param>
        /// <param name="yAxis">The local y axis attached to the plane.  Allows the slider to measure off distances along the plane.</param>
        /// <param name="pointAnchor">Point defined on the second body's local space.</param>
        /// <returns>Physics Joint.</returns>
        /// <remarks>
        /// This joint is useful for restricting bodies to planar motion.  It is not active if it is used to join static objects together.
        /// </remarks>
        public PhysicsJoint3D CreatePlaneSliderJoint(PhysicsBody3D bodyA, PhysicsBody3D bodyB, Vector3 planeAnchor, Vector3 planeNormal, Vector3 xAxis, Vector3 yAxis, Vector3 pointAnchor)
        {
            // All three directions are converted through bodyA's orientation and normalized
            // individually. They are not made orthogonal to each other here.
            planeNormal = GetGlobalDirection(bodyA, planeNormal);
            xAxis = GetGlobalDirection(bodyA, xAxis);
            yAxis = GetGlobalDirection(bodyA, yAxis);
            planeAnchor = bodyA.Position + planeAnchor;
            pointAnchor = bodyB.Position + pointAnchor;

            PhysicsJoint3D newPhysicsJoint = new PhysicsJoint3D(JointType3D.PlaneSlider, bodyA, bodyB, this, planeAnchor, planeNormal, xAxis, yAxis, pointAnchor);
            return newPhysicsJoint;
        }

        /// <summary>
        /// Creates a constraint that allows relative translational motion between two bodies along an axis.
        /// </summary>
        /// <param name="bodyA">The first connected body.</param>
        /// <param name="bodyB">The second connected body.</param>
        /// <param name="lineAnchor">The position of the line in worldspace.</param>
        /// <param name="lineDirection">The direction of the line along which the bodies can move.</param>
        /// <param name="pointAnchor">Point defined on the second body's local space.</param>
        /// <returns>Physics Joint.</returns>
        /// <remarks>
        /// This is essentially the one dimensional case of a planar joint.  Motion along the line 
        /// as well as rotation is free, but other motions are inhibited.
        /// </remarks>
        public PhysicsJoint3D CreatePrismaticJoint(PhysicsBody3D bodyA, PhysicsBody3D bodyB, Vector3 lineAnchor, Vector3 lineDirection, Vector3 pointAnchor)
        {
            lineDirection = GetGlobalDirection(bodyA, lineDirection);
            lineAnchor = bodyA.Position + lineAnchor;
            pointAnchor = bodyB.Position + pointAnchor;
            
            PhysicsJoint3D newPhysicsJoint = new PhysicsJoint3D(JointType3D.Prismatic, bodyA, bodyB, this, lineAnchor, lineDirection, pointAnchor);
            return newPhysicsJoint;
        }

        /// <summary>
        /// Create a constraint that extends the hinge to allow a third degree rotational freedom.
        /// </summary>
        /// <param name="bodyA">First entity to be constrained.</param>
        /// <param name="bodyB">Second entity attached to the constraint.</param>
        /// <param name="anchorLocation">Anchor point in space.</param>
        /// <param name="freeAxis">Axis which is axis of freedom.</param>
        /// <returns>Physics Joint.</returns>
        /// <remarks>
        /// TwistJoint expanded to allow rotation freely inside its motionAxis, instead of force rotation to a value.
        /// </remarks>
        public PhysicsJoint3D CreateSwivelHingeJoint(PhysicsBody3D bodyA, PhysicsBody3D bodyB, Vector3 anchorLocation, Vector3 freeAxis)
        {
            freeAxis = GetGlobalDirection(bodyA, freeAxis);
            anchorLocation = bodyA.Position + anchorLocation;

            PhysicsJoint3D newPhysicsJoint = new PhysicsJoint3D(JointType3D.SwivelHinge, bodyA, bodyB, this, anchorLocation, freeAxis);
            return newPhysicsJoint;
        }

        /// <summary>
        /// Create a constraint that allows constrains relative rotation around an anchor to be along two axes.
        /// </summary>
        /// <param name="bodyA">First entity to be constrained.</param>
        /// <param name="bodyB">Second entity attached to the constraint.</param>
        /// <param name="anchorLocation">The anchor point about which the entities may rotate relative to each other.</param>
        /// <returns>Physics Joint.</returns>
        /// <remarks>This constraint shares the resistance to twisting that the SwingLimit has, and inherits its limitations in range of motion.</remarks>
        public PhysicsJoint3D CreateUniversalJoint(PhysicsBody3D bodyA, PhysicsBody3D bodyB, Vector3 anchorLocation)
        {
            anchorLocation = bodyA.Position + anchorLocation;
            
            PhysicsJoint3D newPhysicsJoint = new PhysicsJoint3D(JointType3D.Universal, bodyA, bodyB, this, anchorLocation);
            return newPhysicsJoint;
        }

        /// <summary>
        /// Creates a constraint that pulls an entity towards a goal location.
        /// </summary>
        /// <param name="body">Entity to constrain.</param>
        /// <param name="grabLocation">Target towards which the entity will be pulled.</param>
        /// <returns>Physics Joint.</returns>
        public PhysicsJoint3D CreateMotorizedGrabSpring(PhysicsBody3D body, Vector3 grabLocation)
        {
            grabLocation = body.Position + grabLocation;
            // The same body is passed as both bodies because this joint has only one participant.
            PhysicsJoint3D newPhysicsJoint = new PhysicsJoint3D(JointType3D.MotorizedGrabSpring, body, body, this, grabLocation);
            return newPhysicsJoint;
        }

        /// <summary>
        /// Removes the joint from the Space.
        /// </summary>
        /// <param name="physicJoint">Joint to remove.</param>
        public void RemoveJoint(PhysicsJoint3D physicJoint)
        {
            // If the world was never created, removal does nothing.
            if (Space != null)
            {
                if (physicJoint.PhysicJoint != null)
                {
                    Space.Remove(physicJoint.PhysicJoint);
                }

                if (physicJoint.PhysicSolverGroup != null)
                {
                    Space.Remove(physicJoint.PhysicSolverGroup);
                }

                if (physicJoint.LinearMotor != null)
                {
                    // Each motor is deactivated before it is removed, so it applies no further
                    // effect even if removal does not take effect immediately.
                    physicJoint.LinearMotor.IsActive = false;
                    Space.Remove(physicJoint.LinearMotor);
                }

                if (physicJoint.AngularMotor != null)
                {
                    physicJoint.AngularMotor.IsActive = false;
                    Space.Remove(physicJoint.AngularMotor);
                }
            }
        }

        /// <summary>
        /// Removes a rigid body
        /// </summary>
        /// <param name="physicsBody">Physics Body</param>
        public void RemoveRigidBody(PhysicsBody3D physicsBody)
        {
            // Removal is delegated to the body, which receives this space and decides whether to
            // remove its entity or its static collidable.
            physicsBody.Remove(this.Space);
        }

        /// <summary>
        /// Performs only one step of the simulation
        /// </summary>
        /// <param name="gameTime">Runtime clock data</param>
        public void Update(TimeSpan gameTime)
        {
            // The elapsed seconds are handed to the space, which steps in increments of
            // TimeStepDuration. The step length stays 1/60 s no matter how much time has passed.
            this.Space.Update((float)gameTime.TotalSeconds);
        }

        /// <summary>
        /// Destroys the physics world
        /// </summary>
        public void DestroyWorld()
        {
        }

        private Vector3 GetGlobalDirection(PhysicsBody3D body, Vector3 direction)
        {
            // The basis vectors of the world transform are normalized because a scaled transform
            // would otherwise stretch the result.
            Matrix entityWorldMatrix = body.WorldTransform;
            Vector3 localUpAxis = entityWorldMatrix.Up;
            Vector3 localRightAxis = entityWorldMatrix.Right;
            Vector3 localForwardAxis = entityWorldMatrix.Forward;
            localUpAxis.Normalize();
            localRightAxis.Normalize();
            localForwardAxis.Normalize();

            // The direction's components weight bodyA's right, up and forward axes. For example,
            // (0,1,0) on an unrotated body maps to its up axis, and the result is normalized to
            // unit length.
            Vector3 resultDirection = (direction.X * localRightAxis) + (direction.Y * localUpAxis) + (direction.Z * localForwardAxis);
            resultDirection.Normalize();
            return resultDirection;
        }
    }
}
