using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Base class for colliders
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public abstract class Collider3D : Component, IDisposable
    {
        protected PhysicBody3D physicBody;

        /// <summary>
        /// Transforms Cache owned by a Entity parent
        /// </summary>
        private List<Transform3D> cachedTransforms;

        [DataMember]
        protected Vector3 offset;

        /// <summary>
        /// Saves the combined local-transformation of its related manager and the actual transform3D of the collider itself.
        /// Final Combined result = (Offset Matrix) * [( Manager Local Matrix) * (Collider Local Matrix)] * ( Collider World Matrix )[automatically]
        /// </summary>
        private Matrix hierarchyTransform;

        /// <summary>
        /// The Transform 3D
        /// </summary>
        [RequiredComponent]
        protected Transform3D transform3D;

        /// <summary>
        /// The used transform to visual representaion of physic body used.
        /// </summary>
        protected Transform3D usedTransform;

        /// <summary>
        /// BaseModel assigned to the entity, used to adjust the collider shape to its real size
        /// </summary>
        protected BaseModel cs;

        [DataMember]
        protected float margin;

        /// <summary>
        /// Gets/Sets the internal collider shape.
        /// </summary>
        public abstract IColliderShape3D InternalColliderShape { get; protected set; }

        /// <summary>
        /// Creates the collider shape3 D.
        /// </summary>
        /// <returns>
        /// The created shape.
        /// </returns>
        protected abstract IColliderShape3D CreateColliderShape3D();

        /// <summary>
        /// Refresh the values used in the collider shape3 D.
        /// </summary>
        protected abstract void RefreshShapeDimensions();

        /// <summary>
        /// Gets the associated physic body
        /// </summary>
        public PhysicBody3D PhysicBody
        {
            get
            {
                return this.physicBody;
            }
        }

        /// <summary>
        /// Gets or sets collision margin.
        /// </summary>
        [RenderPropertyAsFInput(MinLimit = 0)]
        public float Margin
        {
            get
            {
                return this.margin;
            }

            set
            {
                // Negative margins are clamped to zero.
                this.margin = Math.Max(0, value);
                if (this.InternalColliderShape != null)
                {
                    this.InternalColliderShape.Margin = this.margin;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the user space Offset of the shape (Local Space of the physic body).
        /// </summary>
        public Vector3 Offset
        {
            get
            {
                return this.offset;
            }

            set
            {
                this.offset = value;
                // Any offset change rebuilds the offset matrix, which is also pushed to the live
                // shape.
                this.RefreshHierarchyTransform();
            }
        }

        /// <summary>
        /// Gets/Sets the Offser 
        /// </summary>
        protected Matrix OffsetTransform
        {
            get
            {
                return this.hierarchyTransform;
            }

            set
            {
                this.hierarchyTransform = value;
                // The matrix is cached even without a shape, so it can be reapplied when the shape
                // is created.
                if (this.InternalColliderShape != null)
                {
                    this.InternalColliderShape.OffsetTransform = value;
                }
            }
        }

        /// <summary>
        /// Default min size of collider given in relation to the size of the bounding box of the model asociated to this component
        /// </summary>
        protected static readonly float MinSize = 0.0001f;

        /// <summary>
        /// Sets default values to contructed object.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.cachedTransforms = new List<Transform3D>();
            this.hierarchyTransform = Matrix.Identity;

            // Bullet recommends a relation 20:1 per real world size
            this.margin = 0.04f;
        }

        /// <summary>
        /// Test if a point is inside the collider
        /// </summary>
        /// <param name="position">Position in world spase</param>
        /// <returns>True if the point is inside the collider</returns>
        public bool PointTest(Vector3 position)
        {
            // Before the shape exists, or while unowned, no point counts as inside.
            if ((this.Owner == null) || (this.InternalColliderShape == null))
            {
                return false;
            }

            return this.Owner.Scene.PhysicsManager.Simulation3D.PointTest(this.InternalColliderShape, position);
        }

        /// <summary>
        /// Instances that need to be called after all other components have
        /// been initialized.
        /// </summary>
        protected internal override void ResolveDependencies()
        {
            base.ResolveDependencies();

            // We find the model attached to this entity (if any) to get the bounding box
            this.cs = this.Owner.FindComponent<BaseModel>(false);
            // Unsubscribing before subscribing keeps a repeated dependency pass from adding the
            // handler twice.
            if (cs != null)
            {
                // and registers the event that is fired when the model is refreshed, so we can rescale the collider shape if necessary
                this.cs.Refreshed -= OnModelRefreshed;
                this.cs.Refreshed += OnModelRefreshed;
            }
        }

        /// <summary>
        /// Instances that are called when a component is added to a entity
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // The shape needs the entity tree, so its creation waits for EntityInitialized when
            // the entity is not yet initialized.
            if (this.Owner.IsInitialized)
            {
                this.BaseCreateColliderShape();
            }
            else
            {
                // Unsubscribing first stops repeated Initialize calls from stacking handlers.
                this.Owner.EntityInitialized -= this.OnEntityInitialized;
                this.Owner.EntityInitialized += this.OnEntityInitialized;
            }
        }

        /// <summary>
        /// Instances that removes component dependencies.
        /// </summary>
        protected internal override void DeleteDependencies()
        {
            this.DestroyCollider();

            base.DeleteDependencies();
        }

        /// <summary>
        /// Destroys the collider shape of the component
        /// </summary>
        private void DestroyCollider()
        {
            if (this.cs != null)
            {
                this.cs.Refreshed -= this.OnModelRefreshed;
            }

            // The shape is taken out of the body before it is disposed, so the body never holds a
            // disposed shape.
            this.RemoveCollider();

            this.InternalColliderShape?.Dispose();
            this.InternalColliderShape = null;
        }

        /// <summary>
        /// Sweeps test.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <param name="maxDistance">The maximum distance.</param>
        /// <param name="filterMask">The filter mask.</param>
        /// <returns>A hit from the convex cast.</returns>
        public HitResult3D SweepTest(Vector3 direction, float maxDistance, CollisionCategory3D filterMask = (CollisionCategory3D)ushort.MaxValue)
        {
            // The sweep starts at the entity pose with the collider offset applied and unit scale;
            // only the translation moves, so the shape keeps its orientation along the sweep.
            var source = this.OffsetTransform * Matrix.CreateFromTRS(this.transform3D.Position, this.transform3D.Orientation, Vector3.One);
            var target = source;
            // E.g. direction (0,0,1) and maxDistance 5 move the target 5 units along Z; a
            // direction that is not unit length scales the distance with it.
            target.Translation = source.Translation + (direction * maxDistance);
            return this.Owner.Scene.PhysicsManager.Simulation3D.ConvexSweepTest(this.InternalColliderShape, source, target, filterMask);
        }

        /// <summary>
        /// Sweeps test from a given start and end point.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <param name="maxDistance">The maximum distance.</param>
        /// <param name="resultsOutput">Report results.</param>
        /// <param name="filterMask">The filter mask.</param>
        public void SweepTestAll(Vector3 direction, float maxDistance, IList<HitResult3D> resultsOutput, CollisionCategory3D filterMask = (CollisionCategory3D)ushort.MaxValue)
        {
            var source = this.OffsetTransform * Matrix.CreateFromTRS(this.transform3D.Position, this.transform3D.Orientation, Vector3.One);
            var target = source;
            target.Translation = source.Translation + (direction * maxDistance);
            this.Owner.Scene.PhysicsManager.Simulation3D.ConvexSweepTestAll(this.InternalColliderShape, source, target, resultsOutput, filterMask);
        }

        private void OnEntityInitialized(object sender, EventArgs e)
        {
            this.BaseCreateColliderShape();

            // The handler runs once; later initializations of the entity do not recreate the
            // shape.
            this.Owner.EntityInitialized -= this.OnEntityInitialized;
        }

        /// <summary>
        /// Create a collider shape in RigidBody.
        /// </summary>
        protected virtual void BaseCreateColliderShape()
        {
            // The body is looked up first so the new shape can be attached to it right after
            // creation.
            this.RefreshRigidBody();

            this.InternalColliderShape = this.CreateColliderShape3D();
            if (this.InternalColliderShape != null)
            {
                if (this.physicBody != null)
                {
                    if (this.physicBody.InternalBody != null)
                    {
                        this.AddShapeToRigidBody();
                    }
                }

                // Set initial offset
                this.Offset = offset;

                // Set Initial scale
                this.InternalColliderShape.LocalScaling = this.transform3D.Scale;
                // Scaling is set before the dimensions are refreshed, so both the entity scale and
                // the model size apply.
                this.RefreshShapeDimensions();
            }
        }

        protected virtual void AddShapeToRigidBody()
        {
            this.physicBody.InternalBody.AddColliderShape(this.InternalColliderShape);
        }

        /// <summary>
        /// Iterates the ancestors finding the parent rigidBody and cache all Transfomr3Ds until the manager
        /// to register evens and concatenate its variations.
        /// </summary>
        internal void RefreshRigidBody()
        {
            // We need calculate the localHierarchy from Collider to RigidBody (excluded)
            this.hierarchyTransform = Matrix.Identity;

            // Remove previous component if exists
            if (this.physicBody != null)
            {
                this.UnregisterEvents();

                // Remove shape from Old bodyRigid
                if (this.physicBody.InternalBody != null)
                {
                    this.physicBody.InternalBody.RemoveColliderShape(this.InternalColliderShape);
                }

                // Clearing the shape reference here means a shape created earlier is dropped from
                // this collider, not reattached to the new body.
                this.InternalColliderShape = null;
                this.physicBody = null;
            }

            // Walks from the owner up through its parents and stops at the first entity that has a
            // physic body or is disposed.
            for (Entity current = this.Owner; current != null && this.physicBody == null; current = current.Parent)
            {
                if (current.IsDisposed)
                {
                    break;
                }

                this.physicBody = current.FindComponent<PhysicBody3D>(false);
                var tr3D = current.FindComponent<Transform3D>(true);

                // We compute the localhierarchy
                if (tr3D != null)
                {
                    // Only transforms below the body are cached, since the body's own transform is
                    // driven by the simulation.
                    if (this.physicBody == null)
                    {
                        // We add the transform to the cache of transforms to keep track of these changes.
                        this.cachedTransforms.Add(tr3D);
                    }
                }
            }

            // If found
            if (this.physicBody != null)
            {
                this.usedTransform = this.physicBody.Transform3D;
                this.RegisterEvents();
            }
            else
            {
                // Without a body the cached transforms are dropped and the collider is attached to
                // nothing.
                this.cachedTransforms.Clear();
            }

            // Adding shape to rigidBody
            if (this.InternalColliderShape != null)
            {
                if (this.physicBody != null)
                {
                    if (this.physicBody.InternalBody != null)
                    {
                        this.AddShapeToRigidBody();
                    }
                }
            }
        }

        /// <summary>
        /// Unregister rigidbody and remove shape if it is necessary.
        /// </summary>
        protected void RemoveCollider()
        {
            if (this.physicBody != null)
            {
                if (this.physicBody.InternalBody != null)
                {
                    this.physicBody.InternalBody.RemoveColliderShape(this.InternalColliderShape);
                }
            }

            this.UnregisterEvents();
        }

        /// <summary>
        /// Register all events.
        /// </summary>
        private void RegisterEvents()
        {
            if (this.physicBody == null)
            {
                return;
            }

            // Subscribe rigid body deleted to recalculate the parent manager cache.
            this.physicBody.OnComponentRemoved -= this.OnRigidBodyDeleted;
            this.physicBody.OnComponentRemoved += this.OnRigidBodyDeleted;

            // Subscribe Transform3DChange to collider3DUpdate
            for (int i = 0; i < this.cachedTransforms.Count; i++)
            {
                var parent = this.cachedTransforms[i];
                parent.LocalTransformChanged -= this.OnLocalTransformChanged;
                parent.LocalTransformChanged += this.OnLocalTransformChanged;
            }

            this.transform3D.ScaleChanged -= this.OnScaleChanged;
            this.transform3D.ScaleChanged += this.OnScaleChanged;
        }

        /// <summary>
        /// Unregister all events in colliders.
        /// </summary>
        private void UnregisterEvents()
        {
            for (int i = 0; i < this.cachedTransforms.Count; i++)
            {
                var t3d = this.cachedTransforms[i];
                t3d.LocalTransformChanged -= this.OnLocalTransformChanged;
            }

            // The cache is emptied here, so a following RegisterEvents has no parents to listen to
            // unless RefreshRigidBody refills it.
            this.cachedTransforms.Clear();

            // Unsubscribe Scale change
            if (this.transform3D != null)
            {
                this.transform3D.ScaleChanged -= this.OnScaleChanged;
            }

            if (this.physicBody != null)
            {
                this.physicBody.OnComponentRemoved -= this.OnRigidBodyDeleted;
            }
        }

        /// <summary>
        /// Called when [manager deleted].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnRigidBodyDeleted(object sender, EventArgs e)
        {
            _ = this.Owner.IsDisposed;
        }

        /// <summary>
        /// Called when [scale changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnScaleChanged(object sender, EventArgs e)
        {
            if (this.InternalColliderShape != null)
            {
                // The entity scale is applied as shape scaling, separate from the dimensions set
                // from the model.
                this.InternalColliderShape.LocalScaling = this.transform3D.Scale;
            }
        }

        /// <summary>
        /// Refresh Shape Position.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnLocalTransformChanged(object sender, EventArgs e)
        {
            // We refresh the local transform (discarding the manager variations) we have from the collider to the manager, to indicate that they are updated
            this.RefreshHierarchyTransform();
        }

        /// <summary>
        /// Process the use of the transforms of the parents.
        /// </summary>
        protected virtual void RefreshHierarchyTransform()
        {
            // The base collider has no rotation offset, only the positional offset centred on the
            // model.
            this.OffsetTransform = this.RefreshOffsetTransform(offset, Quaternion.Identity, centerBBox: true);
        }

        /// <summary>
        /// Refreshes the offset transform.
        /// </summary>
        /// <param name="initialOffset">The initial offset.</param>
        /// <returns>A locaized transformation available for bullet.</returns>
        protected Matrix RefreshOffsetTransform(Vector3 initialOffset)
        {
            var refreshedOffsetTransform = Matrix.Identity;
            // The offset is read from the field, not from the parameter; the parameter only
            // decides whether an offset is applied.
            bool noOffset = initialOffset == Vector3.Zero;

            // When the collider sits on the body's own entity, only the offset scaled by the
            // entity scale is needed; e.g. offset (1,0,0) with scale 2 gives a shift of (2,0,0).
            if ((this.usedTransform == null) || (this.transform3D == this.usedTransform))
            {
                if (!noOffset)
                {
                    // We need to scale the offset if needed before multiply
                    Vector3 finalOffset = this.offset * this.transform3D.Scale;
                    refreshedOffsetTransform = Matrix.CreateTranslation(finalOffset);
                }
                else
                {
                    // Do nothing. Identity.
                    refreshedOffsetTransform = Matrix.Identity;
                }
            }
            else
            {
                Quaternion inverseRotation = Quaternion.Inverse(this.usedTransform.Orientation);
                Quaternion localOrientation = Quaternion.Inverse(this.usedTransform.Orientation) * this.transform3D.Orientation;

                Vector3 localTranslation;

                if (noOffset)
                {
                    localTranslation = this.transform3D.Position - this.usedTransform.Position;
                }
                else
                {
                    localTranslation =
                        Vector3.Transform(this.offset, transform3D.WorldTransform) - this.usedTransform.Position;
                }

                // When the collider lies at the body origin, the identity is returned and its
                // relative orientation is not applied.
                if (localTranslation != Vector3.Zero)
                {
                    // Rotate the local translation relative with the manager
                    localTranslation = Vector3.Transform(localTranslation, inverseRotation);

                    refreshedOffsetTransform = Matrix.CreateFromTRS(localTranslation, localOrientation, Vector3.One);
                }
            }

            return refreshedOffsetTransform;
        }

        /// <summary>
        /// Replaces the correct Matrix for bullet offset transform
        /// </summary>
        /// <param name="initialOffset">Initial Shape Offset</param>
        /// <param name="initialOrientation">Initial Shape Orientation</param>
        /// <returns>Correct Matrix</returns>
        protected Matrix RefreshOffsetTransform(Vector3 initialOffset, Quaternion initialOrientation, bool centerBBox = true)
        {
            var refreshedOffsetTransform = Matrix.Identity;
            if (centerBBox)
            {
                // We need to shift the model to keep pivot at center
                if (this.cs != null)
                {
                    if (cs.BoundingBox.HasValue)
                    {
                        // Centring shifts the shape to the model's bounding box centre, so a model
                        // whose pivot is off-centre is still covered.
                        initialOffset += cs.BoundingBox.Value.Center;
                    }
                }
            }

            bool noOffset = initialOffset == Vector3.Zero;
            bool noRotation = initialOrientation == Quaternion.Identity;

            // Same entity as the body: the offset is scaled by the entity scale, and the offset
            // rotation is applied after it.
            if ((this.usedTransform == null) || (this.transform3D == this.usedTransform))
            {
                if (!noOffset)
                {
                    // We need to scale the offset if needed before multiply
                    Vector3 finalOffset = initialOffset * this.transform3D.Scale;

                    if (!noRotation)
                    {
                        refreshedOffsetTransform = Matrix.CreateFromTRS(finalOffset, initialOrientation, Vector3.One);
                    }
                    else
                    {
                        refreshedOffsetTransform = Matrix.CreateTranslation(finalOffset);
                    }
                }
                else
                {
                    if (!noRotation)
                    {
                        refreshedOffsetTransform = Matrix.CreateFromQuaternion(initialOrientation);
                    }
                }
            }
            else
            {
                // Child entity: the collider's world position and orientation are expressed in the
                // body's frame, since the engine places the shape relative to the body.
                Quaternion inverseRotation = Quaternion.Inverse(this.usedTransform.Orientation);
                Quaternion localOrientation = Quaternion.Inverse(this.usedTransform.Orientation) * this.transform3D.Orientation;

                Vector3 localTranslation;

                if (noOffset)
                {
                    localTranslation = this.transform3D.Position - this.usedTransform.Position;
                }
                else
                {
                    localTranslation =
                        Vector3.Transform(initialOffset, transform3D.WorldTransform) - this.usedTransform.Position;
                }

                // Unlike the one-argument overload, a relative rotation alone also produces a
                // matrix; the orientation offset is combined only inside this branch.
                if (localTranslation != Vector3.Zero || localOrientation != Quaternion.Identity)
                {
                    // Rotate the local translation relative with the manager
                    localTranslation = Vector3.Transform(localTranslation, inverseRotation);

                    if (!noRotation)
                    {
                        // Concatenate local orientation rotations
                        localOrientation *= initialOrientation;
                    }

                    refreshedOffsetTransform = Matrix.CreateFromTRS(localTranslation, localOrientation, Vector3.One);
                }
            }

            return refreshedOffsetTransform;
        }

        /// <summary>
        /// Called when [OnModelRefreshed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnModelRefreshed(object sender, System.EventArgs e)
        {
            this.OnModelRefreshed();
        }

        protected virtual void OnModelRefreshed()
        {
            this.RefreshShapeDimensions();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            this.DestroyCollider();
        }
    }

    /// <summary>
    /// Base class for colliders
    /// </summary>    
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public abstract class Collider3D<T> : Collider3D
    where T : IColliderShape3D
    {
        /// <summary>
        /// The Internal Collider Shape Object
        /// </summary>
        protected T physicColliderShape;

        /// <summary>
        /// Gets/Sets the internal collider shape.
        /// </summary>
        public override IColliderShape3D InternalColliderShape
        {
            get
            {
                return this.physicColliderShape;
            }

            protected set
            {
                // The cast throws if a shape of another kind is assigned; null passes through.
                this.physicColliderShape = (T)value;
            }
        }

        public Collider3D()
        {
        }

        /// <summary>
        /// Sets default values to contructed object.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
        }

        /// <summary>
        /// Creates the collider shape3 D t.
        /// </summary>
        /// <returns>The created shape.</returns>
        protected override IColliderShape3D CreateColliderShape3D()
        {
            // All collider shapes must be created with a initial margin. (Bullet Convention)
            // Collider shapes also must be created with a valid UserData reference to obtain its wrapper easily.
            var colliderShape = this.CreateColliderShape3D_T();

            if (colliderShape != null)
            {
                // Every shape gets the current margin when created, and UserData points back to
                // this collider so engine callbacks can find it.
                colliderShape.Margin = this.margin;
                colliderShape.UserData = this;
            }

            return colliderShape;
        }

        protected abstract T CreateColliderShape3D_T();
    }
}
