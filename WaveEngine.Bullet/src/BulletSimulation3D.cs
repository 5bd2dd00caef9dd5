using System;
using System.Collections.Generic;
using System.Linq;
using BulletSharp;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// Bullet simulation manager.
    /// </summary>
    public sealed class BulletSimulation3D : ISimulation3D, IPausable, IDisposable
    {
        /// <summary>
        /// Set to true only while the native world is stepping; creation and removal check it and
        /// queue bodies instead of touching the world mid-step.
        /// </summary>
        internal bool IsLocked { get; private set; }

        private Vector3 gravity;

        /// <summary>
        /// Gets or sets the gravity.
        /// </summary>
        /// <value>
        /// The gravity.
        /// </value>
        public Vector3 Gravity
        {
            get
            {
                return this.gravity;
            }

            set
            {
                this.gravity = value;
                // Before Initialize the world does not exist, so the value is only stored;
                // Initialize hands it to the new world.
                if (this.State != ExecutionState.None)
                {
                    ((DynamicsWorld)this.discreteDynamicsWorld).SetGravity(ref this.gravity);
                }
            }
        }

        private BulletSharp.DiscreteDynamicsWorld discreteDynamicsWorld;
        private BulletSharp.CollisionDispatcher dispatcher;
        private BulletSharp.CollisionConfiguration collisionConfiguration;
        private BulletSharp.BroadphaseInterface broadphase;

        private List<BulletPhysicBody3D> bodiesToBeInitialized;
        private List<BulletPhysicBody3D> bodiesToBeRemoved;

        private bool applySpeculativeContactRestitution;

        /// <summary>
        /// Gets or sets a value indicating whether [apply speculative contact restitution].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [apply speculative contact restitution]; otherwise, <c>false</c>.
        /// </value>
        public bool ApplySpeculativeContactRestitution
        {
            get
            {
                return this.applySpeculativeContactRestitution;
            }

            set
            {
                this.applySpeculativeContactRestitution = value;
                // While the state is None only the field changes, and Initialize does not hand
                // it to the new world.
                if (this.State != ExecutionState.None)
                {
                    this.discreteDynamicsWorld.ApplySpeculativeContactRestitution = this.applySpeculativeContactRestitution;
                }
            }
        }

        /// <summary>
        /// Gets or sets the world scale.
        /// </summary>
        /// <value>
        /// The world scale.
        /// </value>
        public float WorldScale { get; set; }

        /// <summary>
        /// Gets or sets the maximum sub steps.
        /// </summary>
        /// <value>
        /// The maximum sub steps.
        /// </value>
        public int MaxSubSteps { get; set; }

        /// <summary>
        /// Gets or sets the length of the fixed time step.
        /// </summary>
        /// <value>
        /// The length of the fixed time step.
        /// </value>
        public float FixedTimeStep { get; set; }

        /// <summary>
        /// Gets the internal world.
        /// </summary>
        /// <value>
        /// The internal world.
        /// </value>
        public object InternalWorld
        {
            get
            {
                return this.discreteDynamicsWorld;
            }
        }

        internal DiscreteDynamicsWorld World
        {
            get
            {
                return this.discreteDynamicsWorld;
            }
        }

        private BulletDebugDraw3D bulletDebugDraw;

        private DebugDrawFlags drawFlags;

        /// <summary>
        /// Gets or sets the debug draw flags.
        /// </summary>
        /// <value>
        /// The debug draw flags.
        /// </value>
        public DebugDrawFlags DrawFlags
        {
            get
            {
                return this.drawFlags;
            }

            set
            {
                this.drawFlags = value;
                // The debug drawer exists only after Initialize, so a value set earlier is held
                // and applied by Initialize when it reassigns DrawFlags.
                if (this.bulletDebugDraw != null)
                {
                    this.bulletDebugDraw.DebugMode = (BulletSharp.DebugDrawModes)value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public ExecutionState State { get; set; }

        private ISimulationDebugDraw3D debugDraw;

        private ISimulationDebugDraw3D DebugDrawInstance
        {
            get
            {
                return this.debugDraw;
            }

            set
            {
                this.debugDraw = value;
                // Before Initialize the instance is only stored; Initialize reassigns this
                // property so the drawer is wired once it exists.
                if (this.bulletDebugDraw != null)
                {
                    this.bulletDebugDraw.ImplementationInstance = value;
                    // A null implementation detaches the drawer from the world rather than leaving
                    // one that forwards to nothing.
                    this.World.DebugDrawer = value != null ? this.bulletDebugDraw : null;
                }
            }
        }

        /// <summary>
        /// Occurs when [on physic step].
        /// </summary>
        public event EventHandler OnPhysicStep;

        private List<BulletPhysicBody3D> physicBodyList;
        private CollisionObject pointTestObject;

        private BulletRayTestManager rayTestManager;
        private List<BulletJoint3D> breakableJointList;

        /// <summary>
        /// Initializes a new instance of the <see cref="BulletSimulation3D"/> class.
        /// </summary>
        public BulletSimulation3D()
        {
            // None marks a simulation with no native world; most entry points use it either to
            // return early or to initialize lazily.
            this.State = ExecutionState.None;

            this.MaxSubSteps = 1;

            // The setter runs while the state is None, so this only stores the value without
            // touching a world.
            this.Gravity = new Vector3(0, -9.8f, 0);
            this.WorldScale = 1.0f;
            this.FixedTimeStep = 1f / 60f;

            this.drawFlags = DebugDrawFlags.DrawWireframe | DebugDrawFlags.DrawAabb | DebugDrawFlags.DrawFeaturesText | DebugDrawFlags.DrawContactPoints | DebugDrawFlags.DrawText | DebugDrawFlags.DrawConstraints | DebugDrawFlags.DrawConstraintLimits;
            // AABB drawing is added to the mask above and then cleared here, so the default mask
            // leaves it out.
            this.drawFlags &= ~DebugDrawFlags.DrawAabb;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            // The native library must be loaded before any BulletSharp object below is created.
            Native.LoadNativeLibrary();

            // Collisions
            this.pointTestObject = new CollisionObject() { CollisionShape = new SphereShape(0) };
            this.physicBodyList = new List<BulletPhysicBody3D>();

            this.collisionConfiguration = new DefaultCollisionConfiguration();
            this.dispatcher = new CollisionDispatcher(this.collisionConfiguration);
            // Registers GImpact collision so non-convex mesh shapes can collide through this
            // dispatcher.
            GImpactCollisionAlgorithm.RegisterAlgorithm(this.dispatcher);

            this.broadphase = new DbvtBroadphase(null);
            // Ghost objects need this callback to keep their own overlapping-pair lists in step
            // with the broadphase.
            this.broadphase.OverlappingPairCache.SetInternalGhostPairCallback(new GhostPairCallback());

            var solver = new SequentialImpulseConstraintSolver();

            this.discreteDynamicsWorld = new DiscreteDynamicsWorld(this.dispatcher, this.broadphase, solver, this.collisionConfiguration);
            this.discreteDynamicsWorld.SetGravity(ref this.gravity);

            this.bodiesToBeInitialized = new List<BulletPhysicBody3D>();
            this.bodiesToBeRemoved = new List<BulletPhysicBody3D>();

            // Debug draw
            this.bulletDebugDraw = new BulletDebugDraw3D(this);
            // Reassigning the stored values pushes anything set before Initialize into the newly
            // created debug drawer.
            this.DebugDrawInstance = this.debugDraw;
            this.DrawFlags = this.drawFlags;

            // Rays
            this.rayTestManager = new BulletRayTestManager(this);

            // Breakable Joints
            this.breakableJointList = new List<BulletJoint3D>();

            // Set last so that setters called during Initialize still take the not-yet-active
            // path.
            this.State = ExecutionState.Active;
        }

        #region Colliders
        /// <summary>
        /// Creates the collider shape.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="param">The parameters for create the collider.</param>
        /// <returns>Type of collider shape.</returns>
        public T CreateColliderShape<T>(params object[] param)
            where T : IColliderShape3D
        {
            // Creating a shape initializes the world on demand; the same lazy start is used by the
            // other create methods and RayCast.
            if (this.State == ExecutionState.None)
            {
                this.Initialize();
            }

            // An unsupported type, or a mesh request with fewer than two parameters, returns the
            // default value, which is null for these interfaces.
            T newCollider = default(T);

            if (typeof(T) == typeof(ISphereColliderShape3D))
            {
                newCollider = (T)(object)new BulletSphereCollider3D();
            }
            else if (typeof(T) == typeof(IBoxColliderShape3D))
            {
                newCollider = (T)(object)new BulletBoxCollider3D();
            }
            else if (typeof(T) == typeof(ICapsuleColliderShape3D))
            {
                newCollider = (T)(object)new BulletCapsuleCollider3D();
            }
            else if (typeof(T) == typeof(ICylinderColliderShape3D))
            {
                newCollider = (T)(object)new BulletCylinderCollider3D();
            }
            else if (typeof(T) == typeof(IConeColliderShape3D))
            {
                newCollider = (T)(object)new BulletConeCollider3D();
            }
            else if (typeof(T) == typeof(IMeshColliderShape3D) && param != null && param.Length > 1)
            {
                var mesh = param[0] as WaveEngine.Common.Graphics.Mesh;
                var convex = (bool)param[1];
                if (convex)
                {
                    newCollider = (T)(object)new BulletConvexHullCollider3D(mesh);
                }
                else
                {
                    newCollider = (T)(object)new BulletMeshCollider3D(mesh);
                }
            }

            return newCollider;
        }
        #endregion

        #region Joints
        /// <summary>
        /// Creates the joint.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="J"></typeparam>
        /// <param name="jointDef">Joint definition.</param>
        /// <returns>New <see cref="IJoint3D"/>.</returns>
        public T CreateJoint<T, J>(J jointDef)
            where T : IJoint3D
            where J : JointDef3D<T>
        {
            if (this.State == ExecutionState.None)
            {
                this.Initialize();
            }

            // Unsupported joint types return default(T) without creating anything.
            T newJoint = default(T);

            if (typeof(T) == typeof(IPointToPointJoint3D))
            {
                newJoint = (T)(object)new BulletPointToPointJoint3D(this, (PointToPointJointDef3D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IHingeJoint3D))
            {
                newJoint = (T)(object)new BulletHingeJoint3D(this, (HingeJointDef3D)(object)jointDef);
            }
            else if (typeof(T) == typeof(ISliderJoint3D))
            {
                newJoint = (T)(object)new BulletSliderJoint3D(this, (SliderJointDef3D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IConeTwistJoint3D))
            {
                newJoint = (T)(object)new BulletConeTwistJoint3D(this, (ConeTwistJointDef3D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IGearJoint3D))
            {
                newJoint = (T)(object)new BulletGearJoint3D(this, (GearJointDef3D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IFixedJoint3D))
            {
                newJoint = (T)(object)new BulletFixedJoint3D(this, (FixedJointDef3D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IGeneric6DofJoint3D))
            {
                newJoint = (T)(object)new BulletGeneric6DofJoint3D(this, (Generic6DofJointDef3D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IGeneric6DofSpringJoint3D))
            {
                newJoint = (T)(object)new BulletGeneric6DofSpringJoint3D(this, (Generic6DofSpringJointDef3D)(object)jointDef);
            }

            return newJoint;
        }

        /// <summary>
        /// Removes the specific joint.
        /// </summary>
        /// <param name="joint">Joint to remove.</param>
        public void RemoveJoint(IJoint3D joint)
        {
            // Before Initialize no joint can be in the world, so there is nothing to remove.
            if (this.State == ExecutionState.None)
            {
                return;
            }

            BulletJoint3D bulletJoint = joint as BulletJoint3D;
            if (bulletJoint != null)
            {
                bulletJoint.DestroyJoint();
            }
        }

        /// <summary>
        /// Joints listed here are checked for breakage after every step.
        /// </summary>
        internal void RegisterBreakableJoint(BulletJoint3D joint)
        {
            this.breakableJointList.Add(joint);
        }

        internal void UnregisterBreakableJoint(BulletJoint3D joint)
        {
            this.breakableJointList.Remove(joint);
        }

        /// <summary>
        /// Creates a physic body.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="J"></typeparam>
        /// <param name="bodyDef">Body definition.</param>
        /// <returns>New <see cref="IPhysicBody3D"/>.</returns>
        public T CreatePhysicBody<T, J>(J bodyDef)
            where T : IPhysicBody3D
            where J : PhysicBodyDef3D<T>
        {
            if (this.State == ExecutionState.None)
            {
                this.Initialize();
            }

            // For an unsupported body type this stays null, and that null is still added to the
            // pending list while locked.
            BulletPhysicBody3D newBody = null;

            if (typeof(T) == typeof(IStaticBody3D))
            {
                newBody = new BulletStaticBody3D(this, (StaticBodyDef3D)(object)bodyDef);
            }
            else if (typeof(T) == typeof(IRigidBody3D))
            {
                newBody = new BulletRigidBody3D(this, (RigidBodyDef3D)(object)bodyDef);
            }
            else if (typeof(T) == typeof(IGhostBody3D))
            {
                newBody = new BulletGhostBody3D(this, (GhostBodyDef3D)(object)bodyDef);
            }

            // A body created during a step is queued and its body rebuilt by ProcessPendingBodies
            // once the step has finished.
            if (this.IsLocked)
            {
                this.bodiesToBeInitialized.Add(newBody);
            }

            return (T)(object)newBody;
        }

        /// <summary>
        /// Adds a new physic body.
        /// </summary>
        /// <param name="body">Body to add.</param>
        public void AddPhysicBody(IPhysicBody3D body)
        {
            if (this.State == ExecutionState.None)
            {
                return;
            }

            // Adding a body already in the list does nothing, so a body is added to the world at
            // most once.
            if (this.physicBodyList.Contains(body))
            {
                return;
            }

            BulletPhysicBody3D bulletBody = body as BulletPhysicBody3D;
            if (bulletBody != null)
            {
                this.physicBodyList.Add(bulletBody);
                bulletBody.AddToWorld();
            }
        }

        /// <summary>
        /// Removes a physic body.
        /// </summary>
        /// <param name="body">Body to remove.</param>
        public void RemovePhysicBody(IPhysicBody3D body)
        {
            if (this.State == ExecutionState.None)
            {
                return;
            }

            BulletPhysicBody3D bulletBody = body as BulletPhysicBody3D;
            if (bulletBody != null)
            {
                bool removeFromWorld = true;
                if (bulletBody != null)
                {
                    this.physicBodyList.Remove(bulletBody);
                }

                // A body still queued for initialization is only dequeued; it was never added to
                // the world and so is not removed.
                if (this.bodiesToBeInitialized.Count > 0)
                {
                    removeFromWorld = !this.bodiesToBeInitialized.Remove(bulletBody);
                }

                if (removeFromWorld)
                {
                    // Removal during a step is deferred to ProcessPendingBodies so the world is
                    // not changed while it is stepping.
                    if (this.IsLocked)
                    {
                        this.bodiesToBeRemoved.Add(bulletBody);
                    }
                    else
                    {
                        bulletBody.RemoveFromWorld();
                    }
                }
            }
        }
        #endregion

        #region Physic Actions
        /// <summary>
        /// Creates a physic action.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="param">The parameters for create the action.</param>
        /// <returns>New <see cref="IPhysicAction3D"/>.</returns>
        public T CreatePhysicAction<T>(params object[] param)
            where T : IPhysicAction3D
        {
            if (this.State == ExecutionState.None)
            {
                this.Initialize();
            }

            T newPhysicAction = default(T);

            if (typeof(T) == typeof(ICharacterController3D))
            {
                // Expects param[0] to be a ghost body and param[1] a float step height; otherwise
                // default(T) is returned.
                if (param != null && param.Length > 1)
                {
                    var ghostBody = param[0] as BulletGhostBody3D;
                    float stepHeight = (float)param[1];

                    newPhysicAction = (T)(object)new BulletCharacterController3D(this, ghostBody, stepHeight);
                }
            }

            return newPhysicAction;
        }

        /// <summary>
        /// Removes a physic action.
        /// </summary>
        /// <param name="physicAction">Physic action to remove.</param>
        public void RemovePhysicAction(IPhysicAction3D physicAction)
        {
            if (this.State == ExecutionState.None)
            {
                return;
            }

            var bulletPhysicAction = physicAction as BulletPhysicAction3D;
            if (bulletPhysicAction != null)
            {
                bulletPhysicAction.DestroyAction();
            }
        }
        #endregion

        #region Actions
        /// <summary>
        /// Pause this instance.
        /// </summary>
        public void Pause()
        {
            this.State = ExecutionState.Paused;
        }

        /// <summary>
        /// Resume this instance.
        /// </summary>
        public void Resume()
        {
            this.State = ExecutionState.Active;
        }
        #endregion

        #region RayTest
        /// <summary>
        /// Casts a ray and returns the closest intersecting object.
        /// </summary>
        /// <param name="from">Start point.</param>
        /// <param name="to">End point.</param>
        /// <param name="filterMask">Category filter mask.</param>
        /// <returns>The closest intersecting result or null if no object is hitten.</returns>
        public HitResult3D RayCast(ref Vector3 from, ref Vector3 to, CollisionCategory3D filterMask = CollisionCategory3D.All)
        {
            if (this.State == ExecutionState.None)
            {
                this.Initialize();
            }

            HitResult3D result;
            this.rayTestManager.ClosestRaycast(ref from, ref to, filterMask, out result);
            return result;
        }

        /// <summary>
        /// Casts a ray and returns all intersecting objects.
        /// </summary>
        /// <param name="from">Start point.</param>
        /// <param name="to">End point.</param>
        /// <param name="resultsOutput">A <see cref="List{T}"/> of <see cref="HitResult3D"/> with all intersecting objects.</param>
        /// <param name="filterMask">Category filter mask.</param>
        public void RayCastAll(ref Vector3 from, ref Vector3 to, IList<HitResult3D> resultsOutput, CollisionCategory3D filterMask = CollisionCategory3D.All)
        {
            // A null output list is ignored; a non-null list is always cleared, even when nothing
            // is hit.
            if (resultsOutput == null)
            {
                return;
            }

            resultsOutput.Clear();
            this.rayTestManager.AllRaycast(ref from, ref to, filterMask, resultsOutput);
        }

        /// <summary>
        /// Casts a ray and returns the closest intersecting object.
        /// </summary>
        /// <param name="ray">Ray definition.</param>
        /// <param name="rayDistance">Distance of the ray.</param>
        /// <param name="filterMask">Category filter mask.</param>
        /// <returns>The closest intersecting result or null if no object is hitten.</returns>
        public HitResult3D RayCast(ref Ray ray, float rayDistance, CollisionCategory3D filterMask = CollisionCategory3D.All)
        {
            Vector3 to = default(Vector3);
            // The end point lies rayDistance along the ray from its position, e.g. position
            // (0,0,0), direction (0,0,1) and distance 10 give (0,0,10).
            ray.GetPoint(rayDistance, ref to);
            return this.RayCast(ref ray.Position, ref to, filterMask);
        }

        /// <summary>
        /// Casts a ray and returns all intersecting objects.
        /// </summary>
        /// <param name="ray">Ray definition.</param>
        /// <param name="rayDistance">Distance of the ray.</param>
        /// <param name="resultsOutput">A <see cref="List{T}"/> of <see cref="HitResult3D"/> with all intersecting objects.</param>
        /// <param name="filterMask">Category filter mask.</param>
        public void RayCastAll(ref Ray ray, float rayDistance, IList<HitResult3D> resultsOutput, CollisionCategory3D filterMask = CollisionCategory3D.All)
        {
            Vector3 to = default(Vector3);
            ray.GetPoint(rayDistance, ref to);
            this.RayCastAll(ref ray.Position, ref to, resultsOutput, filterMask);
        }

        /// <summary>
        /// Casts a sweep test and returns the closest intersecting object.
        /// </summary>
        /// <param name="colliderShape">Shape to use.</param>
        /// <param name="from">Start point.</param>
        /// <param name="to">End point.</param>
        /// <param name="filterMask">Category filter mask.</param>
        /// <returns>The closest intersecting result or null if no object is hitten.</returns>
        public HitResult3D ConvexSweepTest(IColliderShape3D colliderShape, Matrix from, Matrix to, CollisionCategory3D filterMask = CollisionCategory3D.All)
        {
            if (this.State == ExecutionState.None)
            {
                this.Initialize();
            }

            var bulletCollider = colliderShape as BulletCollider3D;
            // Sweeps accept convex shapes only; other shapes give default(HitResult3D) without a
            // test.
            if (bulletCollider != null && bulletCollider.InternalShape.IsConvex)
            {
                HitResult3D result;
                this.rayTestManager.ClosestConvexTest(bulletCollider, ref from, ref to, filterMask, out result);
                return result;
            }
            else
            {
                return default(HitResult3D);
            }
        }

        /// <summary>
        /// Casts a sweep test and returns all intersecting objects.
        /// </summary>
        /// <param name="colliderShape">Shape to use.</param>
        /// <param name="from">Start point.</param>
        /// <param name="to">End point.</param>
        /// <param name="resultsOutput">A <see cref="List{T}"/> of <see cref="HitResult3D"/> with all intersecting objects.</param>
        /// <param name="filterMask">Category filter mask.</param>
        public void ConvexSweepTestAll(IColliderShape3D colliderShape, Matrix from, Matrix to, IList<HitResult3D> resultsOutput, CollisionCategory3D filterMask = CollisionCategory3D.All)
        {
            if (resultsOutput == null)
            {
                return;
            }

            resultsOutput.Clear();
            var bulletCollider = colliderShape as BulletCollider3D;
            if (bulletCollider != null && bulletCollider.InternalShape.IsConvex)
            {
                this.rayTestManager.AllConvexTest(bulletCollider, ref from, ref to, filterMask, resultsOutput);
            }
        }
        #endregion

        /// <summary>
        /// Detects if a given position is inside of the collider.
        /// </summary>
        /// <param name="physicBody">Physic body to check.</param>
        /// <param name="position">Position to check.</param>
        /// <returns>A value indicating if the position is inside of the collider.</returns>
        public bool PointTest(IPhysicBody3D physicBody, Vector3 position)
        {
            bool result = false;
            var bulletBody = physicBody as BulletPhysicBody3D;
            if (bulletBody != null)
            {
                // Moves the shared probe sphere to the tested position before each query.
                this.pointTestObject.WorldTransform = Matrix.CreateTranslation(position);
                result = ((CollisionWorld)this.World).GetPointTest(bulletBody.physicBody, this.pointTestObject);
            }

            return result;
        }

        /// <summary>
        /// Detects if a given position is inside of the shape.
        /// </summary>
        /// <param name="shape">Shape to check.</param>
        /// <param name="position">Position to check.</param>
        /// <returns>A value indicating if the position is inside of the shape.</returns>
        public bool PointTest(IColliderShape3D shape, Vector3 position)
        {
            bool result = false;
            int index = -1;
            var bulletCollider = shape as BulletCollider3D;
            if (bulletCollider != null && bulletCollider.Body != null)
            {
                // Assumes the body's shape is a compound; the collider's child index in it is
                // needed for the per-shape test.
                var compound = bulletCollider.Body.physicBody.CollisionShape as BulletSharp.CompoundShape;

                for (int i = 0; i < compound.ChildList.Count; i++)
                {
                    var child = compound.GetChildShape(i);
                    if (child == bulletCollider.InternalShape)
                    {
                        index = i;
                        break;
                    }
                }

                // A collider not found among the compound's children gives false.
                if (index >= 0)
                {
                    this.pointTestObject.WorldTransform = Matrix.CreateTranslation(position);
                    result = ((CollisionWorld)this.World).GetShapePointTest(bulletCollider.Body.physicBody, this.pointTestObject, index);
                }
            }

            return result;
        }

        /// <summary>
        /// Detects collision pairs with the specified physic body.
        /// </summary>
        /// <param name="physicBody">Physic body to check.</param>
        /// <param name="collisionStore">The collision store.</param>
        public void ContactTest(IPhysicBody3D physicBody, ICollisionInfoStore3D collisionStore)
        {
            // Contact queries run only while Active, so a paused simulation reports nothing.
            if (this.State != ExecutionState.Active)
            {
                return;
            }

            var bulletBody = physicBody as BulletPhysicBody3D;
            if (bulletBody != null)
            {
                bulletBody.ContactTest(collisionStore);
            }
        }

        /// <summary>
        /// Detects collision pairs between two specific bodies.
        /// </summary>
        /// <param name="physicBodyA">First body to check.</param>
        /// <param name="physicBodyB">Second body to check.</param>
        /// <param name="collisionStore">The collision store.</param>
        public void ContactPairTest(IPhysicBody3D physicBodyA, IPhysicBody3D physicBodyB, ICollisionInfoStore3D collisionStore)
        {
            if (this.State == ExecutionState.Active)
            {
                var bulletBodyA = physicBodyA as BulletPhysicBody3D;
                var bulletBodyB = physicBodyB as BulletPhysicBody3D;
                if (bulletBodyA != null && bulletBodyB != null)
                {
                    bulletBodyA.ContactPairTest(bulletBodyB, collisionStore);
                }
            }
        }

        /// <summary>
        /// Advances the Simulation
        /// </summary>
        /// <param name="gameTime">Time elapsed</param>
        public void Step(TimeSpan gameTime)
        {
            if (this.State != ExecutionState.Active)
            {
                return;
            }

            // The lock must cover only the native step, so that ProcessPendingBodies below can
            // change the world directly.
            this.IsLocked = true;
            this.discreteDynamicsWorld.StepSimulation((float)gameTime.TotalSeconds, this.MaxSubSteps, this.FixedTimeStep);
            this.IsLocked = false;

            // Pending removals run before pending initializations, so a body queued for both ends
            // up initialized.
            this.ProcessPendingBodies();

            // Runs after pending bodies are handled, so it sees the list as it stands after this
            // step's changes.
            this.ProcessCollisions();

            // Check broken joints
            for (int i = 0; i < this.breakableJointList.Count; i++)
            {
                this.breakableJointList[i].CheckJointIntegrity();
            }

            // Raised last, after collisions and joint checks, with null event args.
            if (this.OnPhysicStep != null)
            {
                this.OnPhysicStep(this, null);
            }
        }

        /// <summary>
        /// Force debug drawing
        /// </summary>
        public void DebugDraw()
        {
            // The static instance is set only for this call and cleared after, so drawing happens
            // only when this method is called.
            BulletSharp.DebugDraw.Instance = this.bulletDebugDraw;
            this.World?.DebugDrawWorld();
            BulletSharp.DebugDraw.Instance = null;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Sets the debug draw.
        /// </summary>
        /// <param name="debugDraw">The debug draw.</param>
        public void SetDebugDraw(ISimulationDebugDraw3D debugDraw)
        {
            this.DebugDrawInstance = debugDraw;
        }

        private void ProcessPendingBodies()
        {
            if (this.bodiesToBeRemoved.Count > 0)
            {
                for (int i = 0; i < this.bodiesToBeRemoved.Count; i++)
                {
                    this.bodiesToBeRemoved[i].RemoveFromWorld();
                }

                this.bodiesToBeRemoved.Clear();
            }

            if (this.bodiesToBeInitialized.Count > 0)
            {
                for (int i = 0; i < this.bodiesToBeInitialized.Count; i++)
                {
                    this.bodiesToBeInitialized[i].RegenerateBody();
                }

                this.bodiesToBeInitialized.Clear();
            }
        }

        private void ProcessCollisions()
        {
            // An index loop, so callbacks may add or remove bodies during contact processing.
            for (int i = 0; i < this.physicBodyList.Count; i++)
            {
                var body = this.physicBodyList[i];
                if (body.collisionStore.ProcessCollision && body.physicBody != null)
                {
                    body.ProcessContacts(true);
                }
            }
        }
    }
}
