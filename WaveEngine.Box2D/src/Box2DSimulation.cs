/*
 * Runs the 2D physics simulation on a native Box2D world. Initialize creates the world lazily on
 * the first call that needs it: an event subscription, shape, body or joint creation, or the world
 * body. Step advances the world with a time accumulator, then applies body and joint creations and
 * removals that were deferred because the world was locked. It then checks breakable joints and
 * the contact cache. Native contact and debug-draw callbacks reach managed code through static
 * instance slots set only around World.Step and DrawDebugData. Gravity and sleeping are cached so
 * they can be set before the world exists.
 */
using System;
using System.Collections.Generic;
using Box2D;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    public sealed class Box2DSimulation : ISimulation2D
    {
        /// <summary>
        /// Null until Initialize and again after Dispose.
        /// </summary>
        internal b2World World;
        bool allowSleeping;
        Vector2 gravity;

        /// <summary>
        /// Created in the constructor rather than in Initialize. It maps the integer keys stored in
        /// native user data back to managed objects.
        /// </summary>
        internal UserDataStore UserDataStore;
        Box2DDebugDraw box2DDebugDraw;
        DebugDrawFlags drawFlags;
        ISimulationDebugDraw2D debugDraw;
        /// <summary>
        /// Wraps native contact pointers in Box2DContact objects, creating one through
        /// NewInstanceHandle the first time a pointer is looked up.
        /// </summary>
        internal BasicCache<IntPtr, Box2DContact> ContactCache;

        Box2DContactListener contactListener;
        Box2DRigidBody worldBody;

        /// <summary>
        /// Length in seconds of the time passed to the last Step; InvLastStep holds its reciprocal,
        /// or 0 when the length was 0.
        /// </summary>
        internal float LastStep;
        internal float InvLastStep;

        List<Box2DJoint> breakableJointList;
        internal Box2DCollideHelper CollideHelper;

        /// <summary>
        /// Creations and removals requested while the world was locked; they are applied after
        /// stepping, when the world is unlocked.
        /// </summary>
        List<Box2DJoint> jointsToBeInitialized;
        List<Box2DJoint> jointsToBeRemoved;
        List<Box2DRigidBody> bodiesToBeInitialized;
        List<Box2DRigidBody> bodiesToBeRemoved;

        /// <summary>
        /// currentTime is the total game time received, and accumulatorTime is the total time
        /// already simulated. The step sizes are fixed at 1/60 s, with a 1/75 to 1/50 s window in
        /// which the exact remainder is used.
        /// </summary>
        TimeSpan accumulatorTime;
        TimeSpan currentTime;
        TimeSpan deltaTime = TimeSpan.FromSeconds(1.0 / 60.0);
        TimeSpan minDeltaTime = TimeSpan.FromSeconds(1.0 / 75.0);
        TimeSpan maxDeltaTime = TimeSpan.FromSeconds(1.0 / 50.0);

        public event EventHandler OnPhysicStep;

        public bool IsLocked => World != null && World.IsLocked();

        public event ContactDelegate BeginCollision
        {
            // The contact listener exists only after Initialize, so subscribing or unsubscribing
            // triggers initialization first.
            add
            {
                if (this.State == ExecutionState.None)
                {
                    this.Initialize();
                }

                this.contactListener.BeginCollision += value;
            }

            remove
            {
                if (this.State == ExecutionState.None)
                {
                    this.Initialize();
                }

                this.contactListener.BeginCollision -= value;
            }
        }

        public event ContactDelegate EndCollision
        {
            add
            {
                if (this.State == ExecutionState.None)
                {
                    this.Initialize();
                }

                this.contactListener.EndCollision += value;
            }

            remove
            {
                if (this.State == ExecutionState.None)
                {
                    this.Initialize();
                }

                this.contactListener.EndCollision -= value;
            }
        }

        public IEnumerable<ICollisionInfo2D> CollisionList
        {
            get
            {
                // The sequence is evaluated lazily and is empty when there is no world. It walks
                // the native contact list, and reading the next pointer before yielding lets the
                // caller use the current item freely. The walk stops early if the cache returns
                // null.
                if (World != null)
                {
                    var ptr = World.GetContactList();
                    while (ptr != IntPtr.Zero)
                    {
                        Box2DContact item = ContactCache.GetItem(ptr);
                        if (item == null)
                        {
                            break;
                        }

                        ptr = item.B2Contact.GetNext();
                        yield return item;
                    }
                }
            }
        }

        public DebugDrawFlags DrawFlags
        {
            get
            {
                return drawFlags;
            }

            set
            {
                drawFlags = value;
                if (box2DDebugDraw != null)
                    box2DDebugDraw.Flags = value;
            }
        }

        public ExecutionState State { get; set; }

        public Vector2 Gravity
        {
            get
            {
                return gravity;
            }
            set
            {
                gravity = value;
                // Applied to the native world only once it exists; Initialize applies the cached
                // value otherwise.
                if (State != ExecutionState.None)
                {
                    this.World.SetGravity(gravity.ToBox2D());
                }
            }
        }

        public bool AllowSleeping
        {
            get
            {
                return allowSleeping;
            }
            set
            {
                allowSleeping = value;
                if (State != ExecutionState.None)
                {
                    this.World.SetAllowSleeping(value);
                }
            }
        }

        public float WorldScale { get; set; }

        public int VelocityIterations { get; set; }

        public int PositionIterations { get; set; }

        public object InternWorld => World;

        ISimulationDebugDraw2D DebugDrawInstance
        {
            get
            {
                return debugDraw;
            }

            set
            {
                // Before Initialize only the target is stored; Initialize reassigns it so it gets
                // attached. A null target detaches native debug drawing.
                debugDraw = value;
                if (this.box2DDebugDraw != null)
                {
                    this.box2DDebugDraw.ImplementationInstance = value;
                    this.World.SetDebugDraw(value != null ? this.box2DDebugDraw.B2Draw : null);
                }
            }
        }

        public IRigidBody2D WorldStaticBody
        {
            get
            {
                // The static world body is created lazily and then reused. Because it goes through
                // CreateRigidBody, a locked world queues it like any other body.
                if (State == ExecutionState.None)
                {
                    this.Initialize();
                }

                if (worldBody == null)
                {
                    RigidBodyDef2D bodyDef = new RigidBodyDef2D
                    {
                        Type = RigidBodyType2D.Static,
                    };

                    worldBody = (this.CreateRigidBody(bodyDef) as Box2DRigidBody);
                    worldBody.Body.SetMassData(new b2MassData { mass = 1 });
                }

                return worldBody;
            }
        }

        public Box2DSimulation()
        {
            // State is None here, so the Gravity and AllowSleeping setters below only cache their
            // values. The default gravity points along +Y.
            State = ExecutionState.None;
            this.WorldScale = 100;
            this.PositionIterations = 3;
            this.VelocityIterations = 8;
            this.Gravity = new Vector2(0, 9.8f);
            this.AllowSleeping = true;
            this.UserDataStore = new UserDataStore();
            this.drawFlags = DebugDrawFlags.Joint | DebugDrawFlags.Shape;
        }

        public void Initialize()
        {
            // The world is created before the debug draw and the contact listener, because both
            // are attached to it. Setting State to Running here makes later Gravity and
            // AllowSleeping changes reach the world directly.
            this.ContactCache = new BasicCache<IntPtr, Box2DContact>()
            {
                NewInstanceHandle = (ptr) => new Box2DContact(ptr, this),
            };

            this.World = new b2World(this.Gravity.ToBox2D());
            this.World.SetAllowSleeping(this.AllowSleeping);
            this.State = ExecutionState.Running;

            this.box2DDebugDraw = new Box2DDebugDraw(this);
            // Reapplies the target and flags cached before initialization to the new debug draw
            // wrapper.
            this.DebugDrawInstance = this.debugDraw;
            this.DrawFlags = this.drawFlags;
            this.contactListener = new Box2DContactListener(this);
            this.World.SetContactListener(this.contactListener.ContactListener);
            this.breakableJointList = new List<Box2DJoint>();
            this.CollideHelper = new Box2DCollideHelper(this);
            this.jointsToBeInitialized = new List<Box2DJoint>();
            this.jointsToBeRemoved = new List<Box2DJoint>();
            this.bodiesToBeInitialized = new List<Box2DRigidBody>();
            this.bodiesToBeRemoved = new List<Box2DRigidBody>();
        }

        public IRigidBody2D CreateRigidBody(RigidBodyDef2D bodyDef)
        {
            if (State == ExecutionState.None)
            {
                this.Initialize();
            }

            var rigidBodyData = new Box2DRigidBody(this, bodyDef);
            // While the world is locked (inside a step), the body is queued and RegenerateBody is
            // called on it after the step.
            if (World.IsLocked())
            {
                bodiesToBeInitialized.Add(rigidBodyData);
            }

            return rigidBodyData;
        }

        /// <summary>
        /// Does nothing before Initialize. A body still waiting in the creation queue is only
        /// dropped from it. Other bodies are destroyed now, or queued for destruction if the world
        /// is locked.
        /// </summary>
        public void RemoveRigidBody(IRigidBody2D body)
        {
            if (State == ExecutionState.None)
            {
                return;
            }

            if (body is Box2DRigidBody b2dBody)
            {
                bool initialize = true;
                if (bodiesToBeInitialized.Count > 0)
                {
                    initialize = !bodiesToBeInitialized.Remove(b2dBody);
                }

                if (initialize)
                {
                    if (World.IsLocked())
                    {
                        bodiesToBeRemoved.Add(b2dBody);
                    }
                    else
                    {
                        b2dBody.DestroyBody();
                    }
                }
            }
        }

        public T CreateColliderShape<T>() where T : IColliderShape2D
        {
            if (State == ExecutionState.None)
            {
                this.Initialize();
            }

            // Matches only the exact interface types; any other T, including a concrete class,
            // returns default(T).
            T retVal = default(T);
            if (typeof(T) == typeof(ICircleColliderShape2D))
            {
                retVal = (T)(IColliderShape2D)new Box2DCircleColliderShape(this);
            }
            else if (typeof(T) == typeof(IBoxColliderShape2D))
            {
                retVal = (T)(IColliderShape2D)new Box2DRectangleColliderShape(this);
            }
            else if (typeof(T) == typeof(IPolygonColliderShape2D))
            {
                retVal = (T)(IColliderShape2D)new Box2DPolygonColliderShape(this);
            }
            else if (typeof(T) == typeof(IEdgeColliderShape2D))
            {
                retVal = (T)(IColliderShape2D)new Box2DEdgeColliderShape(this);
            }

            return retVal;
        }

        public T CreateJoint<T, J>(J jointDef)
            where T : IJoint2D
            where J : JointDef2D<T>
        {
            if (State == ExecutionState.None)
            {
                this.Initialize();
            }

            if (jointDef == null)
            {
                throw new ArgumentNullException("def");
            }

            // The check compares references, so two null bodies also fail it.
            if (jointDef.BodyA == jointDef.BodyB)
            {
                throw new ArgumentException("CreateJoint error: BodyA must be different than BodyB");
            }

            // Unmatched joint interface types fall through and leave retVal as default(T).
            T retVal = default(T);
            if (typeof(T) == typeof(IRevoluteJoint2D))
            {
                retVal = (T)(IJoint2D)new Box2DRevoluteJoint(this, (RevoluteJointDef2D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IDistanceJoint2D))
            {
                retVal = (T)(IJoint2D)new Box2DDistanceJoint(this, (DistanceJointDef2D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IWeldJoint2D))
            {
                retVal = (T)(IJoint2D)new Box2DWeldJoint(this, (WeldJointDef2D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IPrismaticJoint2D))
            {
                retVal = (T)(IJoint2D)new Box2DPrismaticJoint(this, (PrismaticJointDef2D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IMouseJoint2D))
            {
                retVal = (T)(IJoint2D)new Box2DMouseJoint(this, (MouseJointDef2D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IRopeJoint2D))
            {
                retVal = (T)(IJoint2D)new Box2DRopeJoint(this, (RopeJointDef2D)(object)jointDef);
            }
            else if (typeof(T) == typeof(IWheelJoint2D))
            {
                retVal = (T)(IJoint2D)new Box2DWheelJoint(this, (WheelJointDef2D)(object)jointDef);
            }

            if (World.IsLocked())
            {
                jointsToBeInitialized.Add(retVal as Box2DJoint);
            }

            return retVal;
        }

        public void RemoveJoint(IJoint2D joint)
        {
            if (State == ExecutionState.None)
            {
                return;
            }

            // Mirrors RemoveRigidBody. A joint still waiting in the creation queue is just
            // dropped, a locked world defers the destruction, and otherwise the joint is destroyed
            // immediately.
            if (joint is Box2DJoint b2dJoint)
            {
                bool initialize = true;
                if (jointsToBeInitialized.Count > 0)
                {
                    initialize = !jointsToBeInitialized.Remove(b2dJoint);
                }

                if (initialize)
                {
                    if (World.IsLocked())
                    {
                        jointsToBeRemoved.Add(joint as Box2DJoint);
                    }
                    else
                    {
                        b2dJoint.DestroyJoint();
                    }
                }
            }
        }

        public void Step(TimeSpan gameTime)
        {
            // Does nothing when paused or not initialized, and currentTime does not advance then,
            // so paused time is never simulated later.
            if (State != ExecutionState.Running)
            {
                return;
            }

            this.LastStep = (float)gameTime.TotalSeconds;
            this.InvLastStep = this.LastStep != 0.0f ? 1.0f / this.LastStep : 0.0f;

            if (this.OnPhysicStep != null)
            {
                this.OnPhysicStep(this, null);
            }

            // The listener is exposed statically only for the duration of World.Step, so native
            // contact callbacks during the step reach this simulation.
            b2RawContactListener.Instance = contactListener;

            currentTime += gameTime;
            // For example, with 60 fps (about 16.7 ms) the difference falls between 13.3 and 20
            // ms, so one step of exactly that length runs. With 40 ms the loop takes 16.7 ms
            // twice, leaving 6.7 ms, which is below the window, so it takes 16.7 ms again. The
            // accumulator then runs 10 ms ahead, and the next frame's difference is reduced by
            // that much.
            while (accumulatorTime < currentTime)
            {
                TimeSpan diff = currentTime - accumulatorTime;
                TimeSpan time;
                if (diff > minDeltaTime && diff < maxDeltaTime)
                {
                    time = diff;
                }
                else
                {
                    time = deltaTime;
                }

                this.World.Step((float)time.TotalSeconds, VelocityIterations, PositionIterations);
                accumulatorTime += time;
            }

            b2RawContactListener.Instance = null;

            // The world is unlocked again, so the deferred work runs here: bodies first, then
            // joints, with removals before creations in each.
            this.ProcessPendingBodies();
            this.ProcessPendingJoints();

            for (int i = 0; i < this.breakableJointList.Count; i++)
            {
                this.breakableJointList[i].CheckJointIntegrity();
            }

            this.ContactCache.Check();
        }

        public void DebugDraw()
        {
            // Draws only when a target is set, the wrapper exists (after Initialize) and the
            // wrapper is active. The static slot is set for the duration of DrawDebugData.
            if (DebugDrawInstance != null && this.box2DDebugDraw != null && this.box2DDebugDraw.IsActive)
            {
                b2DebugDraw.Instance = this.box2DDebugDraw;
                this.World.DrawDebugData();
                b2DebugDraw.Instance = null;
            }
        }

        public void Pause()
        {
            this.State = ExecutionState.Paused;
        }

        public void Resume()
        {
            this.State = ExecutionState.Running;
        }

        public void SetDebugDraw(ISimulationDebugDraw2D debugDraw)
        {
            DebugDrawInstance = debugDraw;
        }

        /// <summary>
        /// Frees only the native world; State is left unchanged.
        /// </summary>
        public void Dispose()
        {
            if (World != null)
            {
                World.Dispose();
                World = null;
            }
        }

        public void RegisterBreakableJoint(Box2DJoint joint)
        {
            // The list is created in Initialize, so this requires the simulation to have been
            // initialized.
            this.breakableJointList.Add(joint);
        }

        public void UnregisterBreakableJoint(Box2DJoint joint)
        {
            this.breakableJointList.Remove(joint);
        }

        void ProcessPendingJoints()
        {
            if (this.jointsToBeRemoved.Count > 0)
            {
                for (int i = 0; i < this.jointsToBeRemoved.Count; i++)
                {
                    this.jointsToBeRemoved[i].DestroyJoint();
                }

                this.jointsToBeRemoved.Clear();
            }

            if (this.jointsToBeInitialized.Count > 0)
            {
                for (int i = 0; i < this.jointsToBeInitialized.Count; i++)
                {
                    this.jointsToBeInitialized[i].RegenerateJoint();
                }

                this.jointsToBeInitialized.Clear();
            }
        }

        private void ProcessPendingBodies()
        {
            if (this.bodiesToBeRemoved.Count > 0)
            {
                for (int i = 0; i < this.bodiesToBeRemoved.Count; i++)
                {
                    this.bodiesToBeRemoved[i].DestroyBody();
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
    }
}
