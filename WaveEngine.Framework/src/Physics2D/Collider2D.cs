using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Physics2D
{
	/// <summary>
	/// Abstract class of 2D Collider
	/// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    [AllowMultipleInstances]
    public abstract class Collider2D : Component, IDisposable
    {
        protected static readonly float MinSize = 0.0001f;

        protected ColliderDef2D colliderDef;
        protected IColliderShape2D physicColliderShape;
        private ICollider2D physicCollider;
        protected RigidBody2D rigidBody;
        protected Color lineColor;

        protected internal Vector2 RigidBodyPositionOffset;
        protected internal float RigidBodyAngleOffset;

        [RequiredComponent]
        protected Transform2D transform2D;
        [DataMember]
        protected Vector2 offset;

        private int groupIndex;
        private ColliderCategory2D collisionCategories;
        private ColliderCategory2D collidesWith;

        protected Vector2 cachedDimensions;
        private Vector2 cachedScale;
        private List<Transform2D> cachedTransforms;
        private float cachedAngle;

        protected Platform platform;

        protected bool shapeDirty;

        [DataMember]
        private bool autoRefresh;

        /// <summary>
        /// Initializes a new instance of the <see cref="Collider2D" /> class.
        /// </summary>
        /// <param name="name">The Entity name.</param>
        public Collider2D(string name)
            : base(name)
        {
        }

        private event ContactDelegate BeginCollisionEvent;

        private event ContactDelegate EndCollisionEvent;

        /// <summary>
        /// Notify when the collider begins a collision with another phisical object.
        /// </summary>
        public event ContactDelegate BeginCollision
        {
            // Every change of subscribers re-evaluates which physics events are hooked, so the
            // underlying collider raises begin or end callbacks only while someone listens.
            add
            {
                this.BeginCollisionEvent += value;
                this.UpdateCollisionEvents();
            }

            remove
            {
                this.BeginCollisionEvent -= value;
                this.UpdateCollisionEvents();
            }
        }

        /// <summary>
        /// Notify when the collider stops colliding to another phisical object.
        /// </summary>
        public event ContactDelegate EndCollision
        {
            add
            {
                this.EndCollisionEvent += value;
                this.UpdateCollisionEvents();
            }

            remove
            {
                this.EndCollisionEvent -= value;
                this.UpdateCollisionEvents();
            }
        }

        /// <summary>
        /// Gets or sets the collider density.
        /// </summary>
        /// <value>
        /// The collider density in <see cref="float" />.
        /// </value>
        [DataMember]
        [RenderProperty(Tooltip = "The density, usually in kg/m^2.")]
        public float Density
        {
            get { return this.colliderDef.Density; }
            set { this.colliderDef.Density = value; }
        }

        /// <summary>
        /// Gets or sets the collider friction.
        /// </summary>
        /// <value>
        /// The collider friction in <see cref="float" />.
        /// </value>
        [DataMember]
        [RenderPropertyAsSlider(0, 1, 0.1f, Tooltip = "The friction coefficient, usually in the range [0,1].")]
        public float Friction
        {
            get { return this.colliderDef.Friction; }
            set { this.colliderDef.Friction = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this one is a sensor.
        /// </summary>
        [DataMember]
        [RenderProperty(Tooltip = "A sensor shape collects contact information but never generates a collision response.")]
        public bool IsSensor
        {
            get { return this.colliderDef.IsSensor; }
            set { this.colliderDef.IsSensor = value; }
        }

        /// <summary>
        /// Gets or sets the collider restitution.
        /// </summary>
        /// <value>
        /// The collider restitution in <see cref="float" />.
        /// </value>
        [DataMember]
        [RenderPropertyAsSlider(0, 1, 0.1f, Tooltip = "The restitution (elasticity) usually in the range [0,1].")]
        public float Restitution
        {
            get { return this.colliderDef.Restitution; }
            set { this.colliderDef.Restitution = value; }
        }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        /// <value>
        /// The offset in a <see cref="Vector2" />.
        /// </value>
        [RenderProperty(Tooltip = "The local offset of the collider geometry.")]
        public Vector2 Offset
        {
            get
            {
                return this.offset;
            }

            set
            {
                this.offset = value;
                this.shapeDirty = true;
            }
        }

        /// <summary>
        /// Gets the Physic Collider Shape.
        /// </summary>
        public IColliderShape2D PhysicColliderShape
        {
            get
            {
                return this.physicColliderShape;
            }
        }

        /// <summary>
        /// Gets the Physic Collider.
        /// </summary>
        public ICollider2D PhysicCollider
        {
            get
            {
                return this.physicCollider;
            }
        }

        /// <summary>
        /// Gets the rigidBody Component for this collider.
        /// </summary>
        public RigidBody2D RigidBody
        {
            get
            {
                return this.rigidBody;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="Transform2D"/> that represents the entity.
        /// </summary>
        public Transform2D UsedTransform
        {
            get
            {
                if (this.rigidBody != null && this.rigidBody.Transform2D != null)
                {
                    return this.rigidBody.Transform2D;
                }

                return this.transform2D;
            }
        }

        /// <summary>
        /// Gets or sets the color of the line used to debug draw this collider. Alpha value is ignored.
        /// </summary>
        [DataMember]
        public Color DebugLineColor
        {
            get { return this.lineColor; }
            set { this.lineColor = value; }
        }

        /// <summary>
        /// Gets or sets the Collision Group Index.
        /// </summary>
        [DataMember]
        public int GroupIndex
        {
            get
            {
                return this.groupIndex;
            }

            set
            {
                this.groupIndex = value;
                if (this.physicCollider != null)
                {
                    // The physics layer stores the group index as a short, so values outside
                    // -32768..32767 are truncated when applied.
                    this.physicCollider.GroupIndex = (short)value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Bit array that identify the categories that this collider belong to.
        /// </summary>
        [RenderPropertyAsBitwise(16)]
        [DataMember]
        public ColliderCategory2D CollisionCategories
        {
            get
            {
                return this.collisionCategories;
            }

            set
            {
                this.collisionCategories = value;
                if (this.physicCollider != null)
                {
                    this.physicCollider.CollisionCategories = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Bit array that identify the categories that this collider collides with.
        /// </summary>
        [RenderPropertyAsBitwise(16)]
        [DataMember]
        public ColliderCategory2D CollidesWith
        {
            get
            {
                return this.collidesWith;
            }

            set
            {
                this.collidesWith = value;
                if (this.physicCollider != null)
                {
                    this.physicCollider.MaskBits = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the collider should refresh 
        /// the collider shape inside of the update loop. For performance reasons
        /// it is recommended to not refresh it in every frame. 
        /// </summary>
        /// <value>True by default.</value>
        public bool AutoRefresh
        {
            get
            {
                return this.autoRefresh;
            }

            set
            {
                this.autoRefresh = value;
                // Turning AutoRefresh on applies any change that was deferred while it was off.
                if (this.autoRefresh && this.shapeDirty)
                {
                    this.RefreshColliderShape();
                }
            }
        }

        /// <summary>
        /// Draws the debug lines.
        /// </summary>
        /// <param name="lineBatch">The line batch.</param>
        public abstract void DrawDebugLines(LineBatch2D lineBatch);

        /// <summary>
        /// Gets the Axis Aligned Bounding Box in the Screen Space.
        /// </summary>
        /// <param name="camera">Active camera</param>
        /// <returns>AABB in Screen Space</returns>
        protected abstract RectangleF GetAABBInScreenSpace(Camera2D camera);

        /// <summary>
        /// Gets the Axis Aligned Bounding Box in the Screen Space.
        /// </summary>
        /// <returns>AABB in Screen Space</returns>
        protected abstract RectangleF GetAABBInScreenSpace();

        protected internal override void ResolveDependencies()
        {
            base.ResolveDependencies();

            // Handlers are removed before they are added so that calling this more than once never
            // subscribes twice.
            this.transform2D.RectangleChanged -= this.OnRectangleChanged;
            this.transform2D.ScaleChanged -= this.OnScaleChanged;
            this.transform2D.OriginChanged -= this.OnOriginChanged;

            this.transform2D.RectangleChanged += this.OnRectangleChanged;
            this.transform2D.ScaleChanged += this.OnScaleChanged;
            this.transform2D.OriginChanged += this.OnOriginChanged;

            this.shapeDirty = true;
        }

        protected internal override void DeleteDependencies()
        {
            this.RemoveCollider();
            base.DeleteDependencies();
        }

        protected override void DefaultValues()
        {
            base.DefaultValues();

            // UserData points back to this component so that contact information from the physics
            // layer can be traced to the collider.
            this.colliderDef = new ColliderDef2D() { UserData = this };
            this.AutoRefresh = true;
            this.lineColor = Color.Orange;
            this.GroupIndex = 0;
            this.CollisionCategories = ColliderCategory2D.Cat1;
            this.CollidesWith = ColliderCategory2D.All;

            this.cachedTransforms = new List<Transform2D>();
            this.platform = WaveServices.Platform;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The shape needs the entity tree to be complete so that the rigid body search can
            // succeed; if the owner is not ready yet, creation waits for EntityInitialized.
            if (this.Owner.IsInitialized)
            {
                BaseCreateColliderShape();
            }
            else
            {
                this.Owner.EntityInitialized -= this.OnEntityInitialized;
                this.Owner.EntityInitialized += this.OnEntityInitialized;
            }
        }

        /// <summary>
        /// Check if the point is contained in collider shape
        /// </summary>
        /// <param name="point">point to check</param>
        /// <returns>test result</returns>
        public bool Contain(Vector2 point)
        {
            this.CheckShape();

            var position = this.UsedTransform.Position;

            return this.physicColliderShape.TestPoint(ref point, ref position, this.transform2D.Rotation);
        }

        /// <summary>
        /// Check if a ray intersects with the collider
        /// </summary>
        /// <param name="ray">a reference to the collision check ray</param>
        /// <returns>a value indicating whether the collider intersects or not</returns>
        public bool Intersects(ref Ray ray)
        {
            this.CheckShape();

            float zDepth = this.transform2D.DrawOrder;
            Vector3 pointInScreenSpace;
            ray.IntersectionZPlane(zDepth, out pointInScreenSpace);
            Vector2 pointInScreenSpace2D;
            pointInScreenSpace.ToVector2(out pointInScreenSpace2D);

            return this.Contain(pointInScreenSpace2D);
        }

        /// <summary>
        /// Check if a <see cref="RectangleF"/> intersects with the collider
        /// </summary>
        /// <param name="rectangle">a <see cref="RectangleF"/> to check</param>
        /// <param name="precise">A bool that indicates if the test will be precise(winding test) or only use the BoundingBox of the shape</param>
        /// <returns>a value indicating whether the collider intersects or not</returns>
        public bool Intersects(RectangleF rectangle, bool precise = true)
        {
            if (precise)
            {
                this.CheckShape();
                var position = this.UsedTransform.Position;

                return this.physicColliderShape.TestRectangle(ref rectangle, ref position, this.transform2D.Rotation);
            }
            else
            {
                // The imprecise path tests the collider's bounding box against the given rectangle.
                RectangleF bounding = this.GetAABBInScreenSpace();
                return bounding.Intersects(rectangle);
            }
        }

        /// <summary>
        /// Checks the whether the Collider will be drawn or not
        /// using Frustrum Culling
        /// </summary>
        /// <returns>True if the entity should be drawn and False if not</returns>
        public virtual bool CullingTest(Camera2D camera)
        {
            this.CheckShape();

            RectangleF boundingBox = this.GetAABBInScreenSpace(camera);
            return boundingBox.Intersects(this.platform.ScreenRectangle);
        }

        /// <summary>
        /// Check if a ray intersects with the collider.
        /// </summary>
        /// <param name="collider">Collider to check.</param>
        /// <returns>A value indicating whether the collider intersects or not.</returns>
        public bool Intersects(Collider2D collider)
        {
            // Either side may have no shape yet, for example when the owner was disposed before
            // creation, and in that case the result is false.
            if (this.physicColliderShape == null || collider.physicColliderShape == null)
            {
                return false;
            }

            this.CheckShape();

            var shapeAPosition = this.UsedTransform;
            var shapeBPosition = collider.UsedTransform;

            bool collision = this.physicColliderShape.TestShape(
                shapeAPosition.Position,
                shapeAPosition.Rotation,
                collider.physicColliderShape,
                shapeBPosition.Position,
                shapeBPosition.Rotation);

            return collision;
        }

        /// <summary>
        /// Dispose Collider
        /// </summary>
        public void Dispose()
        {
            this.RemoveCollider();
        }

        /// <summary>
        /// Sets the collider shape.
        /// </summary>
        protected void CheckShape()
        {
            // The dirty flag is cleared only after a refresh, so while AutoRefresh is off, changes
            // build up and are applied the first time it is switched back on.
            if (this.shapeDirty && this.autoRefresh)
            {
                this.RefreshColliderShape();
                this.shapeDirty = false;
            }
        }

        /// <summary>
        /// Refresh the shape of the collider
        /// </summary>
        public abstract void RefreshColliderShape();

        /// <summary>
        /// Creates a Collider shape 2D.
        /// </summary>
        /// <returns>The ColliderShape2D created.</returns>
        protected abstract IColliderShape2D CreateColliderShape2D();

        protected Vector3 GetCenterInWorldSpace()
        {
            var usedTransform = this.UsedTransform;
            // The offset is stored in the body's local frame, so it is rotated by the body's
            // rotation before being added to the world position.
            return usedTransform.Transform3D.Position + Vector2.Rotate(this.RigidBodyPositionOffset, usedTransform.Rotation).ToVector3();
        }

        private void OnEntityInitialized(object sender, EventArgs e)
        {
            BaseCreateColliderShape();
            this.Owner.EntityInitialized -= this.OnEntityInitialized;
        }

        /// <summary>
        /// Creates the collider shape
        /// </summary>
        protected void BaseCreateColliderShape()
        {
            this.RefreshRigidBody();

            this.physicColliderShape = this.CreateColliderShape2D();

            // A shape is always created, but a physics collider exists only when a simulated body
            // was found; without one the shape serves only for queries.
            if (this.rigidBody != null && this.rigidBody.RigidBody != null)
            {
                this.colliderDef.Shape = this.physicColliderShape;
                this.physicCollider = this.rigidBody.RigidBody.CreateCollider(this.colliderDef);

                // Setting the properties again pushes the values that were cached before the
                // collider existed down into the new physics collider.
                this.GroupIndex = this.groupIndex;
                this.CollisionCategories = this.collisionCategories;
                this.CollidesWith = this.collidesWith;
                this.UpdateCollisionEvents();
            }
        }

        private void RefreshRigidBody()
        {
            // Removes the previous RigidBody from the collider.
            if (this.physicCollider != null && this.rigidBody != null)
            {
                this.UnregisterEvents();

                if (this.rigidBody.RigidBody != null)
                {
                    this.rigidBody.RigidBody.DestroyCollider(this.physicCollider);
                }

                this.physicCollider = null;
                this.rigidBody = null;
            }

            // Search for the first Rigidbody available in the enty tree.
            for (Entity e = this.Owner; e != null && this.rigidBody == null; e = e.Parent)
            {
                if (e.IsDisposed)
                {
                    break;
                }

                this.rigidBody = e.FindComponent<RigidBody2D>(true);

                Transform2D transform2d = e.FindComponent<Transform2D>(true);

                // If Rigidbody is null, the hierarchy so far is added to the list in order to calculate every operation.
                if (transform2d != null && this.rigidBody == null)
                {
                    this.cachedTransforms.Add(transform2d);
                }
            }

            // Register to the new rigidbody.
            if (this.rigidBody != null)
            {
                this.RegisterEvents();
            }
            else
            {
                // With no rigid body found anywhere up the tree, the cached transforms are dropped
                // because nothing will ever subscribe to them.
                this.cachedTransforms.Clear();
            }
        }

        /// <summary>
        /// Refreshes the offset position.
        /// </summary>
        /// <param name="initialOffset">Collider local position.</param>
        /// <param name="initialAngle">Collider local angle.</param>
        public virtual void RefreshOffsetPosition(Vector2 initialOffset, float initialAngle)
        {
            this.RigidBodyAngleOffset = initialAngle;

            bool hasOffset = initialOffset != Vector2.Zero;

            Transform2D usedTransform = this.UsedTransform;
            if (usedTransform != null)
            {
                // If is the transform of the entity, then add offset if it has one.
                if (this.transform2D == usedTransform)
                {
                    if (hasOffset)
                    {
                        this.RigidBodyPositionOffset = initialOffset * this.transform2D.Scale;
                    }
                    else
                    {
                        this.RigidBodyPositionOffset = Vector2.Zero;
                    }
                    return;
                }

                // If is not, the transformation is calculated in the following manner.
                this.RigidBodyPositionOffset = Vector2.Zero;
                float angleDistance = this.transform2D.Rotation - usedTransform.Rotation;
                Vector2 localPositionDistance = this.transform2D.Position - usedTransform.Position;
                Vector2 localScaleDistance = this.transform2D.Scale;

                if (localPositionDistance != Vector2.Zero)
                {
                    Vector2.Rotate(ref localPositionDistance, -usedTransform.Rotation, out localPositionDistance);

                    this.RigidBodyPositionOffset += localPositionDistance;
                }

                // The collider's own offset is scaled first and then rotated by the angle between
                // child and body, so a scale of (2,1) on an offset of (1,1) becomes (2,1) before
                // the rotation.
                if (hasOffset)
                {
                    initialOffset *= this.transform2D.Scale;
                    Vector2.Rotate(ref initialOffset, angleDistance, out initialOffset);

                    this.RigidBodyPositionOffset += initialOffset;
                }

                // The relative angle is added after initialAngle has been assigned, so the final
                // angle offset is initialAngle plus the child's rotation minus the body's
                // rotation.
                this.RigidBodyAngleOffset += angleDistance;
            }
            else
            {
                this.RigidBodyPositionOffset = initialOffset;
            }
        }

        private void RegisterEvents()
        {
            // No rigidbody no events.
            if (this.rigidBody == null)
            {
                return;
            }

            // Register events
            this.Owner.Scene.PhysicsManager.PhysicSimulation2D.OnPhysicStep -= this.PhysicSimulation2D_OnPhysicStep;
            this.Owner.Scene.PhysicsManager.PhysicSimulation2D.OnPhysicStep += this.PhysicSimulation2D_OnPhysicStep;

            this.rigidBody.OnComponentRemoved -= this.OnRigidBodyDeleted;
            this.rigidBody.OnComponentRemoved += this.OnRigidBodyDeleted;

            for (int i = 0; i < this.cachedTransforms.Count; i++)
            {
                Transform2D t = this.cachedTransforms[i];
                t.LocalPositionChanged -= this.OnLocalPositionChanged;
                t.LocalOrientationChanged -= this.OnLocalRotationChanged;

                t.LocalPositionChanged += this.OnLocalPositionChanged;
                t.LocalOrientationChanged += this.OnLocalRotationChanged;
            }
        }

        private void UnregisterEvents()
        {
            this.UnregisterCollisionEvents();

            if (this.Owner.Scene != null)
            {
                // Unregister events
                this.Owner.Scene.PhysicsManager.PhysicSimulation2D.OnPhysicStep -= this.PhysicSimulation2D_OnPhysicStep;
            }

            for (int i = 0; i < this.cachedTransforms.Count; i++)
            {
                Transform2D t = this.cachedTransforms[i];
                t.LocalPositionChanged -= this.OnLocalPositionChanged;
                t.LocalOrientationChanged -= this.OnLocalRotationChanged;
            }

            this.cachedTransforms.Clear();

            // Previous RigidBody was not null
            if (this.rigidBody != null)
            {
                this.rigidBody.OnComponentRemoved -= this.OnRigidBodyDeleted;
            }
        }

        private void PhysicSimulation2D_OnPhysicStep(object sender, EventArgs e)
        {
            this.CheckShape();
        }

        private void OnLocalPositionChanged(object sender, EventArgs e)
        {
            this.shapeDirty = true;
        }

        private void OnRectangleChanged(object sender, EventArgs e)
        {
            this.shapeDirty = true;
        }

        private void OnScaleChanged(object sender, EventArgs e)
        {
            var scale = this.transform2D.Scale;

            // Scale events can fire without an actual change, so comparing with the cached value
            // avoids needless rebuilds.
            if (scale != this.cachedScale)
            {
                this.shapeDirty = true;
                this.cachedScale = scale;
            }
        }

        private void OnLocalRotationChanged(object sender, EventArgs e)
        {
            float angle = this.transform2D.Rotation;
            if (angle != this.cachedAngle)
            {
                this.shapeDirty = true;
                this.cachedAngle = angle;
            }
        }

        /// <summary>
        /// When the body is removed, the collider searches the tree again and attaches to the next
        /// rigid body, if any.
        /// </summary>
        private void OnRigidBodyDeleted(object sender, EventArgs e)
        {
            this.BaseCreateColliderShape();
        }

        private void OnOriginChanged(object sender, EventArgs e)
        {
            this.shapeDirty = true;
        }

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        protected void RemoveCollider()
        {
            if (this.rigidBody != null && this.rigidBody.RigidBody != null)
            {
                this.UnregisterCollisionEvents();
                this.rigidBody.RigidBody.DestroyCollider(this.physicCollider);
            }

            if (this.transform2D != null)
            {
                this.transform2D.ScaleChanged -= this.OnScaleChanged;
                this.transform2D.RectangleChanged -= this.OnRectangleChanged;
                this.transform2D.OriginChanged -= this.OnOriginChanged;
            }

            this.UnregisterEvents();
        }

        private void UpdateCollisionEvents()
        {
            if (this.physicCollider != null)
            {
                // Handlers are removed first so that each bridge is hooked at most once however
                // many times this runs.
                this.UnregisterCollisionEvents();

                if (this.BeginCollisionEvent != null)
                {
                    this.physicCollider.BeginCollision += this.PhysicCollider_BeginCollision;
                }

                if (this.EndCollisionEvent != null)
                {
                    this.physicCollider.EndCollision += this.PhysicCollider_EndCollision;
                }
            }
        }

        private void UnregisterCollisionEvents()
        {
            if (this.physicCollider != null)
            {
                this.physicCollider.BeginCollision -= this.PhysicCollider_BeginCollision;

                this.physicCollider.EndCollision -= this.PhysicCollider_EndCollision;
            }
        }

        private void PhysicCollider_BeginCollision(ICollisionInfo2D contact)
        {
            if (this.BeginCollisionEvent != null)
            {
                this.BeginCollisionEvent(contact);
            }
        }

        private void PhysicCollider_EndCollision(ICollisionInfo2D contact)
        {
            if (this.EndCollisionEvent != null)
            {
                this.EndCollisionEvent(contact);
            }
        }
    }
}
