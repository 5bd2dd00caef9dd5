/*
 * Wraps a Bullet collision object behind the engine's 3D body interface and keeps it in step with
 * a set of colliders. The constructor fills shared settings and asks the subclass to build the
 * native object, or, while the simulation is locked, saves the definition for RegenerateBody;
 * until then properties read as defaults and most writes are dropped. One collider is used
 * directly and several are merged into a compound; each change swaps the native shape, reapplies
 * the collider's offset and raises OnColliderCollectionChanged. AddToWorld and RemoveFromWorld
 * register the object and wire collider events, and contact queries turn native contact arrays
 * into store entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    public abstract class BulletPhysicBody3D : IPhysicBody3D
    {
        /// <summary>
        /// The empty collider.
        /// </summary>
        protected static BulletEmptyCollider3D EmptyCollider = new BulletEmptyCollider3D();

        /// <summary>
        /// The simulation where the body belongs.
        /// </summary>
        internal BulletSimulation3D Simulation3D;

        /// <summary>
        /// Internal body object.
        /// </summary>
        internal BulletSharp.CollisionObject physicBody;

        /// <summary>
        /// The body definition
        /// </summary>
        protected PhysicBodyDef3D bodyDef;

        /// <summary>
        /// Every collider attached through AddColliderShape, without duplicates; its count decides
        /// whether collider is a single shape or a compound.
        /// </summary>
        protected internal HashSet<BulletCollider3D> colliders;
        /// <summary>
        /// The collider whose native shape the body actually uses: the shared EmptyCollider when
        /// none are attached, the one collider when there is exactly one, or a
        /// BulletCompoundCollider3D holding all of them.
        /// </summary>
        protected internal BulletCollider3D collider;
        protected object userData;

        /// <summary>
        /// Taken from the body definition at creation; ProcessContacts(bool) reports into it, and a
        /// null store makes that call do nothing.
        /// </summary>
        internal ICollisionInfoStore3D collisionStore;

        /// <summary>
        /// Inverse of the active collider offset, mapping a Bullet world transform back to the
        /// engine's pose; identity while hasOffset is false.
        /// </summary>
        internal Matrix ToWaveWorld;
        /// <summary>
        /// The active collider offset itself, applied to engine poses before they are written to
        /// the Bullet object; identity while hasOffset is false.
        /// </summary>
        internal Matrix ToBulletWorld;
        /// <summary>
        /// True while the active collider's offset transform is not identity; Transform and
        /// SetTransform skip the matrix multiply when it is false.
        /// </summary>
        protected bool hasOffset;

        /// <summary>
        /// Group and mask are kept in fields even without a native object, because BaseAddToWorld
        /// registers the object with these values.
        /// </summary>
        protected CollisionCategory3D collisionCategories;
        protected CollisionCategory3D maskBits;

        /// <summary>
        /// Instantiates the collision object.
        /// </summary>
        /// <param name="bodyDef">Body definition.</param>
        protected abstract void InstantiateCollisionObject(PhysicBodyDef3D bodyDef);

        /// <summary>
        /// Occurs when [collider collection changed].
        /// </summary>
        internal event EventHandler OnColliderCollectionChanged;

        /// <summary>
        /// Setting the collider always goes through SetNewCollider, which swaps the native shape,
        /// reapplies the offset and rewires the collider events.
        /// </summary>
        protected BulletCollider3D Collider
        {
            get
            {
                return this.collider;
            }

            set
            {
                this.SetNewCollider(value);
            }
        }

        protected BulletCompoundCollider3D CompoundCollider
        {
            get
            {
                // Null whenever the current collider is not a compound, as with zero or one
                // attached collider.
                return this.collider as BulletCompoundCollider3D;
            }

            set
            {
                this.Collider = value;
            }
        }

        /// <summary>
        /// Gets the rigidBody.
        /// </summary>
        /// <value>The rigidBody.</value>
        public object InternalBody { get { return this.physicBody; } }

        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        /// <value>The user data.</value>
        public object UserData
        {
            get
            {
                return this.userData;
            }

            set
            {
                this.userData = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is trigger.
        /// </summary>
        /// <value><c>true</c> if this instance is trigger; otherwise, <c>false</c>.</value>
        public bool IsSensor
        {
            get
            {
                // The native object is null while creation is deferred by a locked simulation, so
                // this and the other accessors fall back to defaults and their setters do nothing.
                if (this.physicBody == null)
                {
                    return false;
                }

                // The body counts as a sensor exactly when its native object carries the
                // NoContactResponse collision flag.
                return this.physicBody.CollisionFlags.HasFlag(BulletSharp.CollisionFlags.NoContactResponse);
            }

            set
            {
                if (this.physicBody != null)
                {
                    if (value)
                    {
                        this.physicBody.CollisionFlags |= BulletSharp.CollisionFlags.NoContactResponse;
                    }
                    else
                    {
                        // XOR toggles the bit, so it is applied only when the flag is present;
                        // clearing an unset flag with XOR would set it instead.
                        if ((this.physicBody.CollisionFlags & BulletSharp.CollisionFlags.NoContactResponse) != 0)
                        {
                            this.physicBody.CollisionFlags ^= BulletSharp.CollisionFlags.NoContactResponse;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the friction.
        /// </summary>
        /// <value>The friction.</value>
        public float Friction
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0.0f;
                }

                return this.physicBody.Friction;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.Friction = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the restitution.
        /// </summary>
        /// <value>The restitution.</value>
        public float Restitution
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0.0f;
                }

                return this.physicBody.Restitution;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.Restitution = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the body flags.
        /// </summary>
        /// <value>The body flags.</value>
        public StaticBody3DFlags Flags
        {
            get
            {
                if (this.physicBody == null)
                {
                    return StaticBody3DFlags.None;
                }

                // StaticBody3DFlags and Bullet's CollisionFlags are cast bit for bit in both
                // directions, so each engine flag must share its numeric value with the matching
                // Bullet flag.
                return (StaticBody3DFlags)this.physicBody.CollisionFlags;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.CollisionFlags = (BulletSharp.CollisionFlags)value;
                }
            }
        }

        /// <summary>
        /// Gets the physics transform.
        /// </summary>
        public Matrix Transform
        {
            get
            {
                Matrix transform;
                // Unlike the other accessors this reads physicBody without a null check, so it
                // needs the native object to exist.
                this.physicBody.GetWorldTransform(out transform);
                if (this.hasOffset)
                {
                    // Undo the collider offset: with an offset that only translates by (0,1,0) and
                    // the Bullet object at (0,1,0), ToWaveWorld (a translation by (0,-1,0)) times
                    // it gives the identity, the pose the engine set.
                    Matrix.Multiply(ref this.ToWaveWorld, ref transform, out transform);
                }

                return transform;
            }
        }

        /// <summary>
        /// Gets the collider shapes associated with this body.
        /// </summary>
        /// <value>The collider shapes.</value>
        public IEnumerable<IColliderShape3D> ColliderShapes
        {
            get
            {
                // Yields lazily from the live set, so adding or removing colliders while a caller
                // is still enumerating makes the HashSet throw InvalidOperationException.
                foreach (var collider in this.colliders)
                {
                    yield return collider;
                }
            }
        }

        /// <summary>
        /// Gets or sets the anisotropic friction.
        /// </summary>
        /// <value>The anisotropic friction.</value>
        public Vector3 AnisotropicFriction
        {
            get
            {
                if (this.physicBody == null)
                {
                    return Vector3.Zero;
                }

                return this.physicBody.AnisotropicFriction;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.AnisotropicFriction = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the ccd motion threshold.
        /// </summary>
        /// <value>The ccd motion threshold.</value>
        public float CcdMotionThreshold
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0.0f;
                }

                return this.physicBody.CcdMotionThreshold;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.CcdMotionThreshold = value;
                }
            }
        }

        /// <summary>
        /// <para>If some object moved faster than the <see cref="CcdMotionThreshold"/> in a world step,<para/>
        /// a temporary sphere (with this radius) is placed in the path of the moving object.
        /// <para/>Don't set the ccdSweptShereRadius to zero,<para/> it is ignored and you won't get any swept sphere-shape continuous collision detection.
        /// </summary>
        public float CcdSweptSphereRadius
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0.0f;
                }

                return this.physicBody.CcdSweptSphereRadius;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.CcdSweptSphereRadius = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets Island Manager helpers.
        /// </summary>
        /// <value>The companion id.</value>
        public int CompanionId
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.CompanionId;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.CompanionId = value;
                }
            }
        }

        /// <summary>
        /// Gets the contact damping.
        /// </summary>
        /// <value>The contact damping.</value>
        public float ContactDamping
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0.0f;
                }

                return this.physicBody.ContactDamping;
            }
        }

        /// <summary>
        /// Gets or sets the contact processing threshold.
        /// </summary>
        /// <value>The contact processing threshold.</value>
        public float ContactProcessingThreshold
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0.0f;
                }

                return this.physicBody.ContactProcessingThreshold;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.ContactProcessingThreshold = value;
                }
            }
        }

        /// <summary>
        /// Gets the contact stiffness.
        /// </summary>
        /// <value>The contact stiffness.</value>
        public float ContactStiffness
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0.0f;
                }

                return this.physicBody.ContactStiffness;
            }
        }

        /// <summary>
        /// Gets or sets the deactivation time.
        /// </summary>
        /// <value>The deactivation time.</value>
        public float DeactivationTime
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0.0f;
                }

                return this.physicBody.DeactivationTime;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.DeactivationTime = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether body has contact response.
        /// </summary>
        /// <value><c>true</c> if [has contact response]; otherwise, <c>false</c>.</value>
        public bool HasContactResponse
        {
            get
            {
                if (this.physicBody == null)
                {
                    return false;
                }

                return this.physicBody.HasContactResponse;
            }
        }

        /// <summary>
        /// Gets a value between 0 and 1 (0..1) if this object participates in a simulation-island (igonore objects that have beem deactivated, either automatically or explicitly).
        /// </summary>
        /// <value>The hit fraction.</value>
        public float HitFraction
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0.0f;
                }

                return this.physicBody.HitFraction;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.HitFraction = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the interpolation angular velocity.
        /// </summary>
        /// <value>The interpolation angular velocity.</value>
        public Vector3 InterpolationAngularVelocity
        {
            get
            {
                if (this.physicBody == null)
                {
                    return Vector3.Zero;
                }

                return this.physicBody.InterpolationAngularVelocity;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.InterpolationAngularVelocity = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the interpolation linear velocity.
        /// </summary>
        /// <value>The interpolation linear velocity.</value>
        public Vector3 InterpolationLinearVelocity
        {
            get
            {
                if (this.physicBody == null)
                {
                    return Vector3.Zero;
                }

                return this.physicBody.InterpolationLinearVelocity;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.InterpolationLinearVelocity = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the interpolation world transform.
        /// </summary>
        /// <value>The interpolation world transform.</value>
        public Matrix InterpolationWorldTransform
        {
            get
            {
                if (this.physicBody == null)
                {
                    return Matrix.Identity;
                }

                return this.physicBody.InterpolationWorldTransform;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.InterpolationWorldTransform = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public bool IsActive
        {
            get
            {
                if (this.physicBody == null)
                {
                    return false;
                }

                return this.physicBody.IsActive;
            }
        }

        /// <summary>
        /// Gets or sets the index of the island.
        /// </summary>
        /// <value>The index of the island.</value>
        public int IslandTag
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.IslandTag;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.IslandTag = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is kinematic.
        /// </summary>
        /// <value><c>true</c> if this instance is kinematic; otherwise, <c>false</c>.</value>
        public bool IsKinematicObject
        {
            // These three answers are constants not read from the native object: every body of
            // this class reports static and never kinematic, whatever its collision flags say.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is static.
        /// </summary>
        /// <value><c>true</c> if this instance is static; otherwise, <c>false</c>.</value>
        public bool IsStaticObject
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is static or kinematic.
        /// </summary>
        /// <value><c>true</c> if this instance is static or kinematic; otherwise, <c>false</c>.</value>
        public bool IsStaticOrKinematicObject
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the rolling friction.
        /// </summary>
        /// <value>The rolling friction.</value>
        public float RollingFriction
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0.0f;
                }

                return this.physicBody.RollingFriction;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.RollingFriction = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the spinning friction.
        /// </summary>
        /// <value>The spinning friction.</value>
        public float SpinningFriction
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0.0f;
                }

                return this.physicBody.SpinningFriction;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.SpinningFriction = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the collision filter group.
        /// </summary>
        public CollisionCategory3D CollisionCategories
        {
            get
            {
                return this.collisionCategories;
            }

            set
            {
                this.collisionCategories = value;
                if (this.physicBody != null)
                {
                    // The new group reaches the broadphase only when the native object exists;
                    // otherwise only the field changes.
                    this.physicBody.BroadphaseHandle.CollisionFilterGroup = (int)value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the collision filter mask.
        /// </summary>
        public CollisionCategory3D MaskBits
        {
            get
            {
                return this.maskBits;
            }

            set
            {
                this.maskBits = value;
                if (this.physicBody != null)
                {
                    this.physicBody.BroadphaseHandle.CollisionFilterMask = (int)value;
                }
            }
        }

        /// <summary>
        /// Field setup must come before BaseInstantiateCollisionObject, because that call runs the
        /// subclass's InstantiateCollisionObject, which reads collider and sets physicBody before
        /// the subclass constructor body runs.
        /// </summary>
        public BulletPhysicBody3D(BulletSimulation3D simulation3D, PhysicBodyDef3D bodyDef)
        {
            this.Simulation3D = simulation3D;
            this.colliders = new HashSet<BulletCollider3D>();
            this.ToWaveWorld = Matrix.Identity;
            this.ToBulletWorld = Matrix.Identity;
            this.BaseInstantiateCollisionObject(bodyDef);
        }

        /// <summary>
        /// Adds the collider shape.
        /// </summary>
        /// <param name="shape">The shape.</param>
        public virtual void AddColliderShape(IColliderShape3D shape)
        {
            // Colliders from another backend and ones already attached are ignored, so adding the
            // same shape twice neither changes the compound nor raises the event.
            if (!(shape is BulletCollider3D col) || this.colliders.Contains(col))
            {
                return;
            }

            var currentCount = this.colliders.Count;
            // Switch on the count before adding: with one collider already set, adding a second
            // builds a compound holding both and makes it the body's collider; a third is simply
            // added to that compound.
            switch (currentCount)
            {
                case 0:
                    this.Collider = col;
                    break;
                case 1:
                    var compound = new BulletCompoundCollider3D(this);
                    compound.AddCollider(this.Collider);
                    compound.AddCollider(col);
                    this.CompoundCollider = compound;
                    break;
                default:
                    // Null-conditional because CompoundCollider is null when collider is not a
                    // compound.
                    this.CompoundCollider?.AddCollider(col);
                    break;
            }

            this.colliders.Add(col);
            // The back-reference lets the collider reach its body; RemoveColliderShape clears it
            // again.
            col.Body = this;

            // Recomputed over the updated set, so the new collider's DebugDraw setting takes part.
            this.RefreshDebugDrawFlag();

            // Raised only after the collider is in place, so listeners such as
            // BulletCharacterController3D rebuild from the updated shape; the event args are null.
            this.OnColliderCollectionChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Removes the collider shape.
        /// </summary>
        /// <param name="shape">The shape.</param>
        public virtual void RemoveColliderShape(IColliderShape3D shape)
        {
            if (!(shape is BulletCollider3D col))
            {
                return;
            }

            // HashSet.Remove returns false for a collider not attached here, which ends the call
            // with no change and no event.
            var removed = this.colliders.Remove(col);
            if (!removed)
            {
                return;
            }

            var currentCount = this.colliders.Count;
            // Switch on the count left after removal: none reverts to the shared EmptyCollider,
            // one unwraps the compound, and more just drop the removed collider from the compound.
            switch (currentCount)
            {
                case 0:
                    // The shared EmptyCollider is set with registerEvents false, so this body
                    // attaches no handlers to it.
                    this.SetNewCollider(BulletPhysicBody3D.EmptyCollider, false);
                    break;
                case 1:
                    // With one left, FirstOrDefault yields that surviving collider; it is detached
                    // from the compound before the compound is disposed and then becomes the
                    // body's direct collider.
                    var last = this.colliders.FirstOrDefault();
                    var compound = this.CompoundCollider;
                    compound.RemoveCollider(last);
                    compound?.Dispose();
                    this.Collider = last;
                    break;
                default:
                    (this.collider as BulletCompoundCollider3D)?.RemoveCollider(col);
                    break;
            }

            col.Body = null;

            this.RefreshDebugDrawFlag();

            this.OnColliderCollectionChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Gets the collider shape by index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The collider shape.</returns>
        public IColliderShape3D GetColliderShapeByIndex(int index)
        {
            // Delegates to the current collider, which maps a contact's part id or index to a
            // sub-collider; contact processing calls this for both bodies of each contact.
            return this.collider.GetSubCollider(index);
        }

        internal BulletCollider3D GetConvexCollider()
        {
            // Delegates to the current collider; BulletCharacterController3D builds its controller
            // only when this returns non-null.
            return this.collider.GetConvexShape();
        }

        /// <summary>
        /// Sets the transform.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="orientation">The orientation.</param>
        /// <param name="scale">The scale.</param>
        public virtual void SetTransform(Vector3 position, Quaternion orientation, Vector3 scale)
        {
            if (this.physicBody != null)
            {
                // Scale is dropped: the pose is built with unit scale, so only position and
                // orientation reach the Bullet object.
                Vector3 unitScale = Vector3.One;
                Matrix newTransform = default(Matrix);
                Matrix.CreateFromTRS(ref position, ref orientation, ref unitScale, ref newTransform);
                if (this.hasOffset)
                {
                    // Apply the collider offset on top of the engine pose, the reverse of what
                    // Transform undoes when reading back.
                    Matrix.Multiply(ref this.ToBulletWorld, ref newTransform, out newTransform);
                }

                this.physicBody.WorldTransform = newTransform;
            }
        }

        /// <summary>
        /// Called when [offset transform changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Collider_OnOffsetTransformChanged(object sender, EventArgs e)
        {
            // Reapplies the offset whenever the active collider reports a new offset transform,
            // keeping the engine-space pose unchanged.
            this.SetBodyOffset(this.collider.OffsetTransform);
        }

        /// <summary>
        /// Called when [shape instance changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Collider_OnShapeInstanceChanged(object sender, EventArgs e)
        {
            if (this.physicBody != null)
            {
                // Swap in the collider's new native shape so the Bullet object keeps using the
                // current one.
                this.physicBody.CollisionShape = this.collider.InternalShape;
            }
        }

        /// <summary>
        /// Needs physicBody to exist; SetNewCollider calls it only inside its null check.
        /// </summary>
        internal void SetBodyOffset(Matrix offset)
        {
            // First recover the engine-space pose under the old offset so it survives the change;
            // with an old offset of (0,1,0) and the Bullet object at (0,1,0), this gives the
            // origin.
            var currentTransform = this.hasOffset ?
                this.ToWaveWorld * this.physicBody.WorldTransform :
                this.physicBody.WorldTransform;

            // An identity offset turns the offset path off, so later reads and writes skip the
            // multiply.
            var isIdentity = offset == Matrix.Identity;
            this.hasOffset = !isIdentity;

            if (this.hasOffset)
            {
                // ToBulletWorld keeps the offset and Invert turns ToWaveWorld into its inverse;
                // the recovered pose is then expressed again under the new offset.
                this.ToWaveWorld = this.ToBulletWorld = offset;
                this.ToWaveWorld.Invert();
                this.physicBody.WorldTransform = this.ToBulletWorld * currentTransform;
            }
            else
            {
                this.ToWaveWorld = this.ToBulletWorld = Matrix.Identity;
                this.physicBody.WorldTransform = currentTransform;
            }
        }

        /// <summary>
        /// Returns the native object to its un-offset engine pose and clears the offset matrices;
        /// RemoveColliderEvents calls it before a collider is replaced or the body leaves the
        /// world.
        /// </summary>
        internal void ResetBodyOffset()
        {
            if (this.physicBody == null)
            {
                return;
            }

            var currentTransform = this.hasOffset ?
                this.ToWaveWorld * this.physicBody.WorldTransform :
                this.physicBody.WorldTransform;

            this.hasOffset = false;
            this.ToWaveWorld = this.ToBulletWorld = Matrix.Identity;

            this.physicBody.WorldTransform = currentTransform;
        }

        private void RefreshDebugDrawFlag()
        {
            if (this.physicBody == null)
            {
                return;
            }

            // AND of every collider's DebugDraw: a single collider with DebugDraw false hides the
            // whole body from Bullet's debug drawing, and an empty set leaves visualization on.
            bool currentFlag = true;
            foreach (var col in this.colliders)
            {
                currentFlag &= col.DebugDraw;
            }

            if (!currentFlag)
            {
                this.physicBody.CollisionFlags |= BulletSharp.CollisionFlags.DisableVisualizeObject;
            }
            else
            {
                this.physicBody.CollisionFlags &= ~BulletSharp.CollisionFlags.DisableVisualizeObject;
            }
        }

        protected void BaseInstantiateCollisionObject(PhysicBodyDef3D bodyDef)
        {
            // While the simulation is locked no native object is built; the definition is kept so
            // RegenerateBody can build it later, and physicBody stays null until then.
            if (this.Simulation3D.IsLocked)
            {
                this.bodyDef = bodyDef;
                return;
            }

            this.bodyDef = null;
            this.userData = bodyDef.UserData;
            // Default to the shared empty collider because the subclass reads
            // collider.InternalShape when it builds the native object.
            this.collider = this.collider ?? BulletPhysicBody3D.EmptyCollider;

            this.collisionCategories = bodyDef.CollisionCategories;
            this.maskBits = bodyDef.MaskBits;

            // The CCD and sensor setters below only take effect once the subclass has set
            // physicBody here, so they must follow this call.
            this.InstantiateCollisionObject(bodyDef);

            this.CcdMotionThreshold = bodyDef.CcdMotionThreshold;
            this.CcdSweptSphereRadius = bodyDef.CcdSweptSphereRadius;

            this.collisionStore = bodyDef.CollisionStore;

            this.IsSensor = bodyDef.IsSensor;
        }

        internal void AddToWorld()
        {
            if (this.physicBody != null)
            {
                // Register the object first; SetNewCollider then reapplies the current shape and
                // offset and subscribes to the collider's events, which RemoveFromWorld had
                // unsubscribed.
                this.BaseAddToWorld();

                this.SetNewCollider(this.collider);
            }
        }

        protected virtual void BaseAddToWorld()
        {
            // Registers with the stored filter group and mask, and does nothing if the simulation
            // or its world is null.
            this.Simulation3D?.World?.AddCollisionObject(
                this.physicBody,
                (int)this.collisionCategories,
                (int)this.maskBits);
        }

        internal void RemoveFromWorld()
        {
            // Unsubscribe and reset the offset before removal, leaving the native object at its
            // engine pose.
            this.RemoveColliderEvents();

            this.BaseRemoveFromWorld();
        }

        protected virtual void BaseRemoveFromWorld()
        {
            this.Simulation3D?.World?.RemoveCollisionObject(this.physicBody);
        }

        internal void RegenerateBody()
        {
            // Acts only when creation was deferred, reusing the definition saved by
            // BaseInstantiateCollisionObject while the simulation was locked.
            if (this.physicBody == null)
            {
                this.BaseInstantiateCollisionObject(this.bodyDef);
            }
        }

        public void ContactTest(ICollisionInfoStore3D store)
        {
            // Reports into the caller's store without firing collision events.
            this.ProcessContacts(store, false);
        }

        public unsafe void ContactPairTest(IPhysicBody3D otherBody, ICollisionInfoStore3D store)
        {
            // A null store ends the call before any contact processing begins.
            if (store == null)
            {
                return;
            }

            var other = otherBody as BulletPhysicBody3D;
            var otherBulletBody = other.physicBody;

            if (otherBulletBody == null)
            {
                return;
            }

            store.BeginContactProcess();
            IntPtr contactInfo;
            int size;

            // Fills a native array of BulletContactPoint3D entries for contacts between exactly
            // these two objects; size is the number of entries.
            this.Simulation3D.World.GetPairCollisions(this.physicBody, otherBulletBody, out contactInfo, out size);
            if (size > 0)
            {
                var contactPoints = (BulletContactPoint3D*)contactInfo.ToPointer();
                for (int i = 0; i < size; i++)
                {
                    // IndexA belongs to this body and IndexB to the other, in the order the pair
                    // was passed.
                    var colliderA = this.GetColliderShapeByIndex(contactPoints->IndexA);
                    var colliderB = other.GetColliderShapeByIndex(contactPoints->IndexB);
                    store.AddContact(
                        this,
                        colliderA,
                        otherBody,
                        colliderB,
                        ref contactPoints->ContactPoint3D);

                    // The pointer steps one BulletContactPoint3D forward on each iteration.
                    contactPoints++;
                }
            }

            // Always closes with false, so pair tests never fire collision events.
            store.EndContactProcess(false);
        }

        internal void ProcessContacts(bool fireCollisionEvents = true)
        {
            // Uses the store from the body definition and fires collision events unless told
            // otherwise.
            this.ProcessContacts(this.collisionStore, fireCollisionEvents);
        }

        private unsafe void ProcessContacts(ICollisionInfoStore3D store, bool fireCollisionEvents)
        {
            if (store == null)
            {
                return;
            }

            store.BeginContactProcess();
            IntPtr contactInfo;
            int size;

            this.Simulation3D.World.GetCollisions(
                this.physicBody,
                out contactInfo,
                out size);

            // Walks this object's native contact array with a pointer, one BulletContactPoint3D
            // per step, for size entries.
            var contacts = (BulletContactPoint3D*)contactInfo.ToPointer();
            for (int i = 0; i < size; i++)
            {
                var objA = BulletSharp.CollisionObject.GetManaged(contacts->BodyA);
                var objB = BulletSharp.CollisionObject.GetManaged(contacts->BodyB);
                // UserObject holds the owning engine body, set by the subclasses when they build
                // the native object.
                var bodyA = (BulletPhysicBody3D)objA.UserObject;
                var bodyB = (BulletPhysicBody3D)objB.UserObject;
                var otherRigidBody = this == bodyA ? bodyB : bodyA;
                // A negative part id falls back to the index: PartIdA -1 with IndexA 2 gives 2,
                // while PartIdB 0 stays 0.
                var partIdA = contacts->PartIdA >= 0 ? contacts->PartIdA : contacts->IndexA;
                var partIdB = contacts->PartIdB >= 0 ? contacts->PartIdB : contacts->IndexB;
                // Bullet may list this body as either A or B, so the ids are swapped to this
                // body's side; continuing the example with this body as B, basePartId is 0 and
                // otherPartId is 2.
                var basePartId = this == bodyA ? partIdA : partIdB;
                var otherPartId = this == bodyA ? partIdB : partIdA;
                var colliderA = this.GetColliderShapeByIndex(basePartId);
                var colliderB = otherRigidBody.GetColliderShapeByIndex(otherPartId);

                store.AddContact(
                    this,
                    colliderA,
                    otherRigidBody,
                    colliderB,
                    ref contacts->ContactPoint3D);

                contacts++;
            }

            // Ends with the caller's choice of whether collision events fire.
            store.EndContactProcess(fireCollisionEvents);
        }

        private void SetNewCollider(BulletCollider3D newCollider, bool registerEvents = true)
        {
            // Detach the old collider first: its handlers are removed and the body offset is
            // reset, so the new offset applies to a clean engine pose.
            this.RemoveColliderEvents();

            this.collider = newCollider;

            if (this.physicBody != null)
            {
                // Shape and offset reach Bullet only when the native object exists; otherwise just
                // the field changes, and AddToWorld reapplies it later.
                this.physicBody.CollisionShape = newCollider.InternalShape;

                this.SetBodyOffset(newCollider.OffsetTransform);

                if (registerEvents)
                {
                    // Removing before adding keeps a handler from being subscribed twice when the
                    // same collider is set again, as AddToWorld does.
                    this.collider.OnShapeInstanceChanged -= this.Collider_OnShapeInstanceChanged;
                    this.collider.OnShapeInstanceChanged += this.Collider_OnShapeInstanceChanged;

                    this.collider.OnOffsetTransformChanged -= this.Collider_OnOffsetTransformChanged;
                    this.collider.OnOffsetTransformChanged += this.Collider_OnOffsetTransformChanged;
                }
            }
        }

        private void RemoveColliderEvents()
        {
            // Skips everything when no collider has been assigned yet.
            if (this.collider != null)
            {
                this.collider.OnShapeInstanceChanged -= this.Collider_OnShapeInstanceChanged;
                this.collider.OnOffsetTransformChanged -= this.Collider_OnOffsetTransformChanged;

                this.ResetBodyOffset();
            }
        }
    }
}
