using System.Collections.Generic;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    /// <summary>
    /// Represents a Box2D rigid body.
    /// </summary>
    /// <seealso cref="WaveEngine.Common.Physics2D.IRigidBody2D" />
    public sealed class Box2DRigidBody : IRigidBody2D
    {
        #region Fields

        /// <summary>
        /// Set only by DestroyBody and never cleared, so a destroyed body stays reported as
        /// destroyed.
        /// </summary>
        private bool isDestroyed;
        internal Box2DSimulation Simulation2D;
        /// <summary>
        /// Null until the world accepts the body. Every member checks it and falls back to the
        /// pending definition or to a zero value.
        /// </summary>
        internal global::Box2D.b2Body Body;
        private object userData;
        /// <summary>
        /// Key into the simulation's user data store. 0 means nothing is stored, and the native
        /// body then receives IntPtr.Zero.
        /// </summary>
        private int userDataKey;
        private List<Box2DFixture> colliderList;
        /// <summary>
        /// Non-null only while Body is null. It holds pending settings, in engine units, until
        /// InstantiateRigidBody creates the native body and clears it.
        /// </summary>
        private RigidBodyDef2D rigidBodyDef;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the body position.
        /// </summary>
        /// <value>
        /// The body position.
        /// </value>
        public Vector2 Position
        {
            get
            {
                // Positions stay in engine units in the definition and are scaled by WorldScale
                // only when they enter or leave Box2D.
                if (Body != null)
                {
                    return Box2DConverters.ToWave(Body.GetPosition(), this.Simulation2D.WorldScale);
                }
                else
                {
                    return this.rigidBodyDef.Position;
                }
            }
        }

        /// <summary>
        /// Gets the body angle.
        /// </summary>
        /// <value>
        /// The body angle.
        /// </value>
        public float Angle
        {
            get
            {
                if (Body != null)
                {
                    // Angles and angular velocities are in radians and pass through unscaled; only
                    // lengths and linear quantities go through WorldScale.
                    return Body.GetAngle();
                }
                else
                {
                    return this.rigidBodyDef.Angle;
                }
            }
        }

        /// <summary>
        /// Gets or sets the body linear velocity.
        /// </summary>
        /// <value>
        /// The body linear velocity.
        /// </value>
        public Vector2 LinearVelocity
        {
            get
            {
                if (Body != null)
                {
                    return Box2DConverters.ToWave(Body.GetLinearVelocity(), this.Simulation2D.WorldScale);
                }
                else
                {
                    return this.rigidBodyDef.LinearVelocity;
                }
            }

            // Before the body exists, writes go into the definition and are applied when
            // InstantiateRigidBody builds the b2BodyDef.
            set
            {
                if (Body != null)
                {
                    Body.SetLinearVelocity(Box2DConverters.ToBox2D(value, this.Simulation2D.WorldScale));
                }
                else
                {
                    this.rigidBodyDef.LinearVelocity = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the body angular velocity.
        /// </summary>
        /// <value>
        /// The body angular velocity.
        /// </value>
        public float AngularVelocity
        {
            get
            {
                if (Body != null)
                {
                    return Body.GetAngularVelocity();
                }
                else
                {
                    return this.rigidBodyDef.AngularVelocity;
                }
            }

            set
            {
                if (Body != null)
                {
                    Body.SetAngularVelocity(value);
                }
                else
                {
                    this.rigidBodyDef.AngularVelocity = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the body linear damping.
        /// </summary>
        /// <value>
        /// The body linear damping.
        /// </value>
        public float LinearDamping
        {
            get
            {
                if (Body != null)
                {
                    return Body.GetLinearDamping();
                }
                else
                {
                    return this.rigidBodyDef.LinearDamping;
                }
            }

            set
            {
                if (Body != null)
                {
                    Body.SetLinearDamping(value);
                }
                else
                {
                    this.rigidBodyDef.LinearDamping = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the body angular damping.
        /// </summary>
        /// <value>
        /// The body angular damping.
        /// </value>
        public float AngularDamping
        {
            get
            {
                if (Body != null)
                {
                    return Body.GetAngularDamping();
                }
                else
                {
                    return this.rigidBodyDef.AngularDamping;
                }
            }

            set
            {
                if (Body != null)
                {
                    Body.SetAngularDamping(value);
                }
                else
                {
                    this.rigidBodyDef.AngularDamping = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this body is allowed to sleep.
        /// </summary>
        /// <value>
        ///   <c>true</c> if sleeping is allowed; otherwise, <c>false</c>.
        /// </value>
        public bool AllowSleep
        {
            get
            {
                if (Body != null)
                {
                    return Body.IsSleepingAllowed();
                }
                else
                {
                    return this.rigidBodyDef.AllowSleep;
                }
            }

            set
            {
                if (Body != null)
                {
                    Body.SetSleepingAllowed(value);
                }
                else
                {
                    this.rigidBodyDef.AllowSleep = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the body is awake.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is awake; otherwise, <c>false</c>.
        /// </value>
        public bool Awake
        {
            get
            {
                if (Body != null)
                {
                    return Body.IsAwake();
                }
                else
                {
                    return this.rigidBodyDef.Awake;
                }
            }

            set
            {
                if (Body != null)
                {
                    Body.SetAwake(value);
                }
                else
                {
                    this.rigidBodyDef.Awake = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the body rotation is fixed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [fixed rotation]; otherwise, <c>false</c>.
        /// </value>
        public bool FixedRotation
        {
            get
            {
                if (Body != null)
                {
                    return Body.IsFixedRotation();
                }
                else
                {
                    return this.rigidBodyDef.FixedRotation;
                }
            }

            set
            {
                if (Body != null)
                {
                    Body.SetFixedRotation(value);
                }
                else
                {
                    this.rigidBodyDef.FixedRotation = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this body should be included in the CCD solver.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is bullet; otherwise, <c>false</c>.
        /// </value>
        public bool Bullet
        {
            get
            {
                if (Body != null)
                {
                    return Body.IsBullet();
                }
                else
                {
                    return this.rigidBodyDef.Bullet;
                }
            }

            set
            {
                if (Body != null)
                {
                    Body.SetBullet(value);
                }
                else
                {
                    this.rigidBodyDef.Bullet = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this body is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        public bool Active
        {
            get
            {
                if (Body != null)
                {
                    return Body.IsActive();
                }
                else
                {
                    return this.rigidBodyDef.Active;
                }
            }

            set
            {
                if (Body != null)
                {
                    Body.SetActive(value);
                }
                else
                {
                    this.rigidBodyDef.Active = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the gravity scale.
        /// </summary>
        /// <value>
        /// The gravity scale.
        /// </value>
        public float GravityScale
        {
            get
            {
                if (Body != null)
                {
                    return Body.GetGravityScale();
                }
                else
                {
                    return this.rigidBodyDef.GravityScale;
                }
            }

            set
            {
                if (Body != null)
                {
                    Body.SetGravityScale(value);
                }
                else
                {
                    this.rigidBodyDef.GravityScale = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public RigidBodyType2D Type
        {
            get
            {
                if (Body != null)
                {
                    return Body.GetType();
                }
                else
                {
                    return this.rigidBodyDef.Type;
                }
            }

            set
            {
                if (Body != null)
                {
                    Body.SetType(value);
                }
                else
                {
                    this.rigidBodyDef.Type = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        /// <value>
        /// The user data.
        /// </value>
        public object UserData
        {
            get
            {
                // Once the body exists, the object lives in userData and the native body holds
                // only its integer key.
                if (Body != null)
                {
                    return this.userData;
                }
                else
                {
                    return this.rigidBodyDef.UserData;
                }
            }

            set
            {
                // The old key is released before a new one is stored, so the store keeps no entry
                // for a value this body no longer holds.
                if (this.userData != null)
                {
                    this.userData = null;

                    // Key 0 was never registered, so there is nothing to remove.
                    if (this.userDataKey > 0)
                    {
                        this.Simulation2D.UserDataStore.RemoveUserData(this.userDataKey);
                        this.userDataKey = 0;
                    }

                    if (Body != null)
                    {
                        Body.SetUserData(System.IntPtr.Zero);
                    }
                }

                this.userData = value;
                // Reset here so that a null value leaves key 0 and the body gets IntPtr.Zero.
                this.userDataKey = 0;

                if (value != null)
                {
                    this.userDataKey = this.Simulation2D.UserDataStore.StoreUserData(value);
                }

                if (Body != null)
                {
                    // The native pointer carries the store key, not the managed object.
                    Body.SetUserData(new System.IntPtr(this.userDataKey));
                }
            }
        }

        /// <summary>
        /// Gets the world body origin position.
        /// </summary>
        /// <value>
        /// The world center.
        /// </value>
        public Vector2 WorldCenter
        {
            get
            {
                if (Body != null)
                {
                    // Zero when no native body exists, unlike Position, which falls back to the
                    // pending definition.
                    return Box2DConverters.ToWave(Body.GetWorldCenter(), this.Simulation2D.WorldScale);
                }
                return Vector2.Zero;
            }
        }

        /// <summary>
        /// Gets the local body origin position.
        /// </summary>
        /// <value>
        /// The local center.
        /// </value>
        public Vector2 LocalCenter
        {
            get
            {
                if (Body != null)
                {
                    return Box2DConverters.ToWave(Body.GetLocalCenter(), this.Simulation2D.WorldScale);
                }
                return Vector2.Zero;
            }
        }

        /// <summary>
        /// Gets the list of body colliders.
        /// </summary>
        /// <value>
        /// The colliders.
        /// </value>
        public IEnumerable<ICollider2D> ColliderList
        {
            get
            {
                // Enumerated lazily. Creating or destroying a collider while a caller is iterating
                // makes List<T> throw InvalidOperationException.
                foreach (Box2DFixture fixture in this.colliderList)
                {
                    yield return fixture;
                }
            }
        }

        /// <summary>
        /// Gets the body mass.
        /// </summary>
        /// <value>
        /// The mass.
        /// </value>
        public float Mass
        {
            get
            {
                if (Body != null)
                {
                    return this.Body.GetMass();
                }

                // Zero until the native body exists; a pending definition has no mass.
                return 0;
            }
        }

        /// <summary>
        /// Gets the body inertia.
        /// </summary>
        /// <value>
        /// The inertia.
        /// </value>
        public float Inertia
        {
            get
            {
                if (Body != null)
                {
                    return Body.GetInertia();
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the body mass data.
        /// </summary>
        /// <value>
        /// The mass data.
        /// </value>
        public RigidBodyMassData2D MassData
        {
            get
            {
                if (Body != null)
                {
                    var box2DMassData = new global::Box2D.b2MassData();
                    // GetMassData fills the b2MassData in place; the result is converted
                    // afterwards.
                    Body.GetMassData(box2DMassData);

                    return Box2DConverters.ToWave(box2DMassData, this.Simulation2D.WorldScale);
                }

                return default(RigidBodyMassData2D);
            }

            set
            {
                // Mass data set before the native body exists is dropped, not kept in the
                // definition.
                if (Body != null)
                {
                    Body.SetMassData(Box2DConverters.ToBox2D(value, this.Simulation2D.WorldScale));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is destroyed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is destroyed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDestroyed
        {
            get
            {
                return this.isDestroyed;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="Box2DRigidBody"/> class.
        /// </summary>
        /// <param name="simulation2D">The simulation2D.</param>
        /// <param name="rigidBodyDef">The rigid body definition.</param>
        public Box2DRigidBody(Box2DSimulation simulation2D, RigidBodyDef2D rigidBodyDef)
        {
            // Order matters. The list and Simulation2D must exist before UserData, whose setter
            // uses the simulation's store. UserData must be set before InstantiateRigidBody so
            // that userDataKey reaches the b2BodyDef.
            this.colliderList = new List<Box2DFixture>();

            this.Simulation2D = simulation2D;
            this.UserData = rigidBodyDef.UserData;
            this.InstantiateRigidBody(rigidBodyDef);
        }

        /// <summary>
        /// Sets the body transform.
        /// </summary>
        /// <param name="worldPosition">The world position.</param>
        /// <param name="angle">The angle.</param>
        public void SetTransform(Vector2 worldPosition, float angle)
        {
            if (Body != null)
            {
                Body.SetTransform(Box2DConverters.ToBox2D(worldPosition, this.Simulation2D.WorldScale), angle);
            }
        }

        /// <summary>
        /// Applies a force to this instance.
        /// </summary>
        /// <param name="force">The force.</param>
        /// <param name="point">The point.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        public void ApplyForce(Vector2 force, Vector2 point, bool wake)
        {
            if (Body != null)
            {
                Body.ApplyForce(Box2DConverters.ToBox2D(force, this.Simulation2D.WorldScale), Box2DConverters.ToBox2D(point, this.Simulation2D.WorldScale), wake);
            }
        }

        /// <summary>
        /// Applies a force to center of body.
        /// </summary>
        /// <param name="force">The force.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        public void ApplyForceToCenter(Vector2 force, bool wake)
        {
            if (Body != null)
            {
                Body.ApplyForceToCenter(Box2DConverters.ToBox2D(force, this.Simulation2D.WorldScale), wake);
            }
        }

        /// <summary>
        /// Applies a linear impulse.
        /// </summary>
        /// <param name="impulse">The impulse.</param>
        /// <param name="point">The point.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point, bool wake)
        {
            if (Body != null)
            {
                Body.ApplyLinearImpulse(Box2DConverters.ToBox2D(impulse, this.Simulation2D.WorldScale), Box2DConverters.ToBox2D(point, this.Simulation2D.WorldScale), wake);
            }
        }

        /// <summary>
        /// Applies the torque.
        /// </summary>
        /// <param name="torque">The torque.</param>
        /// <param name="wake">if set to <c>true</c> [wake].</param>
        public void ApplyTorque(float torque, bool wake)
        {
            if (Body != null)
            {
                Body.ApplyTorque(torque, wake);
            }
        }

        /// <summary>
        /// Creates a body collider.
        /// </summary>
        /// <param name="def">The definition.</param>
        /// <returns>
        /// The created <see cref="ICollider2D"/> .
        /// </returns>
        public ICollider2D CreateCollider(ColliderDef2D def)
        {
            var collider = new Box2DFixture(this, def);
            // The fixture is tracked here so that DestroyBody can destroy it together with the
            // body.
            this.colliderList.Add(collider);

            return collider;
        }

        /// <summary>
        /// Destroys a body collider.
        /// </summary>
        /// <param name="collider">The pollider.</param>
        public void DestroyCollider(ICollider2D collider)
        {
            var fixture = collider as Box2DFixture;
            // A collider of another type, or null, is not a Box2DFixture. Remove then finds
            // nothing and no fixture is destroyed.
            this.colliderList.Remove(fixture);

            if (fixture != null)
            {
                fixture.DestroyCollider();
            }
        }

        /// <summary>
        /// Gets the linear velocity of a local point attached to this body.
        /// </summary>
        /// <param name="localPoint">A point on the body measured in its local frame..</param>
        /// <returns>The velocity of point.</returns>
        public Vector2 GetLinearVelocityFromLocalPoint(Vector2 localPoint)
        {
            if (Body != null)
            {
                float worldScale = this.Simulation2D.WorldScale;
                return Box2DConverters.ToWave(Body.GetLinearVelocityFromLocalPoint(Box2DConverters.ToBox2D(localPoint, worldScale)), worldScale);
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Gets the linear velocity of a world point attached to this body.
        /// </summary>
        /// <param name="localPoint">A point in world coordinates..</param>
        /// <returns>
        /// The velocity of point.
        /// </returns>
        public Vector2 GetLinearVelocityFromWorldPoint(Vector2 localPoint)
        {
            if (Body != null)
            {
                float worldScale = this.Simulation2D.WorldScale;
                return Box2DConverters.ToWave(Body.GetLinearVelocityFromWorldPoint(Box2DConverters.ToBox2D(localPoint, worldScale)), worldScale);
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Gets a local point relative to the body's origin given a world point.
        /// </summary>
        /// <param name="worldPoint">A point in world coordinates.</param>
        /// <returns>The corresponding local point relative to the body's origin.</returns>
        public Vector2 GetLocalPoint(Vector2 worldPoint)
        {
            if (Body != null)
            {
                float worldScale = this.Simulation2D.WorldScale;
                return Box2DConverters.ToWave(Body.GetLocalPoint(Box2DConverters.ToBox2D(worldPoint, worldScale)), worldScale);
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Gets a local vector given a world vector.
        /// </summary>
        /// <param name="worldVector">A vector in world coordinates.</param>
        /// <returns>The corresponding local vector.</returns>
        public Vector2 GetLocalVector(Vector2 worldVector)
        {
            if (Body != null)
            {
                float worldScale = this.Simulation2D.WorldScale;
                return Box2DConverters.ToWave(Body.GetLocalVector(Box2DConverters.ToBox2D(worldVector, worldScale)), worldScale);
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Gets the world coordinates of a point given the local coordinates.
        /// </summary>
        /// <param name="localPoint">A point on the body measured in its local frame.</param>
        /// <returns>The same point expressed in world coordinates.</returns>
        public Vector2 GetWorldPoint(Vector2 localPoint)
        {
            if (Body != null)
            {
                float worldScale = this.Simulation2D.WorldScale;
                return Box2DConverters.ToWave(Body.GetWorldPoint(Box2DConverters.ToBox2D(localPoint, worldScale)), worldScale);
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Gets a world vector given a local vector.
        /// </summary>
        /// <param name="localVector">A vector in local coordinates.</param>
        /// <returns>The corresponding world vector.</returns>
        public Vector2 GetWorldVector(Vector2 localVector)
        {
            if (Body != null)
            {
                float worldScale = this.Simulation2D.WorldScale;
                return Box2DConverters.ToWave(Body.GetWorldVector(Box2DConverters.ToBox2D(localVector, worldScale)), worldScale);
            }

            return Vector2.Zero;
        }
        #endregion

        internal void DestroyBody()
        {
            // Runs even when no native body was created, so the stored user data key is still
            // released. It runs before the native body is freed.
            this.UserData = null;

            if (this.Simulation2D != null && Body != null)
            {
                // Fixtures are destroyed before their body is removed from the world.
                foreach (Box2DFixture fixture in this.colliderList)
                {
                    fixture.DestroyCollider();
                }

                this.Simulation2D.World.DestroyBody(Body);
            }

            this.isDestroyed = true;
        }

        #region Box2D's specific

        /// <summary>
        /// Resets the mass.
        /// </summary>
        public void ResetMassData()
        {
            if (Body != null)
            {
                Body.ResetMassData();
            }
        }

        /// <summary>
        /// Regenerates the body in the world.
        /// </summary>
        public void RegenerateBody()
        {
            // Only a body that was deferred by a locked world is created here; an existing body is
            // left as it is.
            if (Body == null)
            {
                this.InstantiateRigidBody(this.rigidBodyDef);
            }
        }

        /// <summary>
        /// Instantiates the box2D rigid body.
        /// </summary>
        /// <param name="def">The rigid body definition.</param>
        private void InstantiateRigidBody(RigidBodyDef2D def)
        {
            // Box2D does not allow bodies to be created while the world is locked during a step.
            // The definition is kept so that RegenerateBody can create the body later.
            if (this.Simulation2D.World.IsLocked())
            {
                this.rigidBodyDef = def;
                return;
            }

            var bodyDef = new global::Box2D.b2BodyDef
            {
                angle = def.Angle,
                active = def.Active,
                allowSleep = def.AllowSleep,
                angularDamping = def.AngularDamping,
                angularVelocity = def.AngularVelocity,
                awake = def.Awake,
                bullet = def.Bullet,
                fixedRotation = def.FixedRotation,
                gravityScale = def.GravityScale,
                linearDamping = def.LinearDamping,
                linearVelocity = Box2DConverters.ToBox2D(def.LinearVelocity, this.Simulation2D.WorldScale),
                position = Box2DConverters.ToBox2D(def.Position, this.Simulation2D.WorldScale),
                type = def.Type,
                userData = new System.IntPtr(this.userDataKey)
            };

            this.Body = this.Simulation2D.World.CreateBody(bodyDef);

            // From here on, the native body is the only source of these settings.
            this.rigidBodyDef = null;
        }
        #endregion
    }
}
