namespace WaveEngine.Framework.Physics3D
{
    using System;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;
    using WaveEngine.Physics;

    /// <summary>
    /// SphereCollider.
    /// </summary>
    public sealed class SphereCollider : Collider3D
    {
        /// <summary>
        /// The instances
        /// </summary>
        private static int instances;

        /// <summary>
        /// The bounding sphere
        /// </summary>
        internal BoundingSphere BoundingSphere;

        /// <summary>
        /// The center
        /// </summary>
        private Vector3 center;

        /// <summary>
        /// The radius
        /// </summary>
        private float radius;

        /// <summary>
        /// Largest half extent of the model's bounding box, the sphere radius before scale and
        /// Radius are applied.
        /// </summary>
        private float originalRadius;

        /// <summary>
        /// The bounding initialized
        /// </summary>
        private bool boundingInitialized;

        /// <summary>
        /// The internal position
        /// </summary>
        private Vector3 internalPosition;

        /// <summary>
        /// The internal orientation
        /// </summary>
        private Quaternion internalQuaternion;

        /// <summary>
        /// The position dirty
        /// </summary>
        private bool positionDirty;

        /// <summary>
        /// The internal scale
        /// </summary>
        private Vector3 internalScale;

        /// <summary>
        /// The scale dirty
        /// </summary>
        private bool scaleDirty;

        private Color lineColor;

        /// <summary>
        /// Model box center after transformation, kept between updates.
        /// </summary>
        private Vector3 localCenter;

        /// <summary>
        /// Initializes a new instance of the <see cref="SphereCollider"/> class.
        /// </summary>
        public SphereCollider()
            : base("SphereCollider" + instances++)
        {
            this.lineColor = Color.Green;
            this.center = Vector3.Zero;
            this.radius = 1;
        }

        /// <summary>
        /// Color used when drawing the debug outline.
        /// </summary>
        public Color LineColor
        {
            get
            {
                return this.lineColor;
            }

            set
            {
                this.lineColor = value;
            }
        }

        /// <summary>
        /// Gets the center.
        /// </summary>
        /// <value>The center.</value>
        public Vector3 Center
        {
            get { return this.center; }
        }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>The radius.</value>
        public float Radius
        {
            get { return this.radius; }

            set
            {
                // Marks the scale dirty so the bounding sphere radius is rebuilt on the next
                // Update.
                this.scaleDirty = true;
                this.radius = value;
            }
        }

        /// <summary>
        /// Draw debug lines for this collider.
        /// </summary>
        /// <param name="lineBatch">Line batch</param>
        public override void DrawDebugLines(LineBatch3D lineBatch)
        {
            if (lineBatch == null)
            {
                throw new ArgumentNullException("lineBatch cannot be null.");
            }

            // Draws the sphere as last computed in Update, so it can lag one frame behind the
            // transform.
            lineBatch.DrawBoundingSphere(ref this.BoundingSphere, ref this.lineColor);
        }

        /// <summary>
        /// Determines whether [is object visible in camera] [the specified camera].
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>True if the collider is not disjoint from the camera frustum.</returns>
        public override bool ContainIn(Camera camera)
        {
            if (camera == null)
            {
                throw new ArgumentNullException("Camera cannot be null.");
            }

            // Perform frustum culling
            ContainmentType containType;
            camera.BoundingFrustum.Contains(ref this.BoundingSphere, out containType);

            // Partly inside counts as visible; only a fully outside sphere is culled.
            return containType != ContainmentType.Disjoint;
        }

        /// <summary>
        /// Determines whether [has collision in this instance] [the specified bounding frustum].
        /// </summary>
        /// <param name="boundingFrustum">The bounding frustum.</param>
        /// <returns>True if the collider has collision.</returns>
        public bool Intersects(ref BoundingFrustum boundingFrustum)
        {
            // Perform frustum collision detection
            var res = this.BoundingSphere.Intersects(boundingFrustum);

            return res;
        }

        /// <summary>
        /// check collision with other sphere
        /// </summary>
        /// <param name="boundingSphere">sphere to check collision</param>
        /// <returns>true, if sphere collide with object</returns>
        public bool Intersects(ref BoundingSphere boundingSphere)
        {
            bool result;
            this.BoundingSphere.Intersects(ref boundingSphere, out result);

            return result;
        }

        /// <summary>
        /// check collision with other box
        /// </summary>
        /// <param name="boundingBox">box to check collision</param>
        /// <returns>true, if box collide with object</returns>
        public bool Intersects(ref BoundingBox boundingBox)
        {
            bool result = false;
            this.BoundingSphere.Intersects(ref boundingBox, ref result);

            return result;
        }

        /// <summary>
        /// check collision with a plane
        /// </summary>
        /// <param name="plane">plane reference</param>
        /// <returns>the indersection type</returns>
        public PlaneIntersectionType Intersects(ref Plane plane)
        {
            PlaneIntersectionType result;
            this.BoundingSphere.Intersects(ref plane, out result);

            return result;
        }

        /// <summary>
        /// Check collision with a ray
        /// </summary>
        /// <param name="ray">reference to a ray</param>
        /// <returns>the ray sistance to the collision</returns>
        public float? Intersects(ref Ray ray)
        {
            float? result;
            this.BoundingSphere.Intersects(ref ray, out result);

            return result;
        }

        /// <summary>
        /// Resolves dependencies when all entities are initialized.
        /// </summary>
        protected internal override void ResolveDependencies()
        {
            // Force recalculate bounding after ResolveDependencies
            this.boundingInitialized = false;
            base.ResolveDependencies();
        }

        /// <summary>
        /// Performs the necessary actions to update the entity.
        /// </summary>
        /// <param name="gameTime">Time elapsed since the last call.</param>
        protected override void Update(TimeSpan gameTime)
        {
            this.BoundingSphereInitialize();

            // The cached position lets the center be recomputed only when the transform moves or a
            // rebuild is forced.
            if (this.positionDirty || this.internalPosition != this.Transform3D.Position || this.internalQuaternion != this.Transform3D.Orientation)
            {
                this.positionDirty = false;

                this.internalPosition = this.Transform3D.Position;
                this.internalQuaternion = this.Transform3D.Orientation;

                // Recomputed from the world transform every time the position changes, so the
                // sphere center follows the entity; the Center offset is added on top in world
                // units.
                this.localCenter = Vector3.Transform(this.InitialBoundingBox.Center, this.Transform3D.WorldTransform);
                this.BoundingSphere.Center = this.center + this.localCenter;
            }

            // Compared separately from position so a scale-only change updates just the radius.
            if (this.scaleDirty || this.internalScale != this.Transform3D.Scale)
            {
                this.scaleDirty = false;

                this.internalScale = this.Transform3D.Scale;

                // Using the largest scale axis keeps the sphere covering the shape under
                // non-uniform scale.
                var maxScale = MathHelper.Max(ref this.internalScale);

                // Radius is the largest half extent of the model box times the largest scale axis
                // times Radius, e.g. half extents (1,2,0.5), scale (1,3,1), Radius 1 gives 2 * 3 *
                // 1 = 6.
                this.BoundingSphere.Radius = this.originalRadius * maxScale * this.radius;
            }
        }

        /// <summary>
        /// Initialize the object attributes.
        /// </summary>
        protected override void Initialize()
        {
            // Starts zeroed; center and radius are filled in by the first Update.
            this.BoundingSphere = default(BoundingSphere);
        }

        /// <summary>
        /// Initialize model properties.
        /// </summary>
        private void BoundingSphereInitialize()
        {
            if (!this.boundingInitialized ||
                (this.Model != null && this.Model.BoundingBoxRefreshed))
            {
                // Runs on the first update, after ResolveDependencies resets the flag, or whenever
                // the model's bounding box is refreshed; it reads Model without a null check on
                // the first pass.
                this.InitialBoundingBox = BoundingOrientedBox.CreateFromBoundingBox(this.Model.BoundingBox);
                this.originalRadius = MathHelper.Max(ref this.InitialBoundingBox.HalfExtent);

                this.boundingInitialized = true;

                // Both flags are set so the next position and scale checks in Update rebuild the
                // sphere from the new box, even if the transform has not changed.
                this.positionDirty = true;
                this.scaleDirty = true;
            }
        }

        protected internal override WaveEngine.Physics.PhysicsBody3D CreatePhysicObject(WaveEngine.Physics.Simulation3D simulation)
        {
            this.BoundingSphereInitialize();

            // Uses the local scale and scale matrix rather than the world transform, so the body
            // is sized from this entity's own scale.
            Vector3 scale = this.Transform3D.LocalScale;
            float maxScale = MathHelper.Max(ref scale);

            float radius = this.originalRadius * maxScale * this.radius;

            Vector3.Transform(ref this.InitialBoundingBox.Center, ref this.Transform3D.ScaleMatrix, out this.localCenter);
            this.localCenter = Vector3.Transform(this.localCenter, Matrix.CreateFromQuaternion(this.Transform3D.Orientation));

            // The body's center is the Center offset plus the entity position plus the scaled and
            // rotated model box center.
            var cpos = new Vector3(this.center.X + this.Transform3D.Position.X + localCenter.X, this.center.Y + this.Transform3D.Position.Y + localCenter.Y, this.center.Z + this.Transform3D.Position.Z + localCenter.Z);

            return simulation.CreateSphere(cpos, radius);
        }
    }
}
