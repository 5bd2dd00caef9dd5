using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// BoxCollider component.
    /// </summary>
    [DataContract]
    public sealed class BoxCollider : Collider3D
    {
        /// <summary>
        /// The instances.
        /// </summary>
        private static int instances = 0;

        /// <summary>
        /// The bounding box.
        /// </summary>
        internal BoundingOrientedBox BoundingBox;

        /// <summary>
        /// The bounding sphere.
        /// </summary>
        internal BoundingSphere BoundingSphere;

        /// <summary>
        /// The center.
        /// </summary>
        private Vector3 center;

        /// <summary>
        /// The size.
        /// </summary>
        private Vector3 size;

        /// <summary>
        /// The half extent.
        /// </summary>
        private Vector3 halfExtent;

        /// <summary>
        /// The debug shape color.
        /// </summary>
        private Color lineColor;

        /// <summary>
        /// The bouding initialized.
        /// </summary>
        private bool boundingInitialized;

        /// <summary>
        /// The internal quaternion.
        /// </summary>
        private Quaternion internalQuaternion;

        /// <summary>
        /// The internal position.
        /// </summary>
        private Vector3 internalPosition;

        /// <summary>
        /// The position dirty.
        /// </summary>
        private bool positionDirty;

        /// <summary>
        /// The internal scale.
        /// </summary>
        private Vector3 internalScale;

        /// <summary>
        /// The scale dirty.
        /// </summary>
        private bool scaleDirty;

        /// <summary>
        /// The local center.
        /// </summary>
        private Vector3 localCenter;

        /// <summary>
        /// Initializes a new instance of the <see cref="BoxCollider"/> class.
        /// </summary>
        public BoxCollider()
            : base("BoxCollider" + instances++)
        {
            this.size = new Vector3(1.0f);
            this.lineColor = Color.Red;
            // Both dirty flags start set, so the first Update fills in the box center, extents and
            // sphere.
            this.positionDirty = true;
            this.scaleDirty = true;

            this.center = Vector3.Zero;
        }

        /// <summary>
        /// Gets or sets the debug shape color.
        /// </summary>
        /// <value>
        /// The debug shape color.
        /// </value>
        public Color DebugLineColor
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
        public Vector3 Center
        {
            get
            {
                return this.center;
            }
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        public Vector3 Size
        {
            get
            {
                return this.size;
            }

            set
            {
                // Marking scale dirty makes the next Update rebuild the half extents with the new
                // size.
                this.scaleDirty = true;
                this.size = value;
            }
        }

        /// <summary>
        /// Draws the debug lines.
        /// </summary>
        /// <param name="lineBatch">The Line3DBatch batcher.</param>
        public override void DrawDebugLines(LineBatch3D lineBatch)
        {
            if (lineBatch == null)
            {
                throw new ArgumentNullException("lineBatch cannot be null.");
            }

            // The outline is the oriented box as last set by Update.
            lineBatch.DrawBoundingOrientedBox(ref this.BoundingBox, ref this.lineColor);
        }

        /// <summary>
        /// Checks whether this collider is contained in the camera frustum.
        /// </summary>
        /// <param name="camera">Camera used by the check.</param>
        /// <returns>
        /// Whether the collider is contained in the camera frustum.
        /// </returns>
        public override bool ContainIn(Camera camera)
        {
            if (camera == null)
            {
                throw new ArgumentNullException("Camera cannot be null.");
            }

            ContainmentType result;
            // The frustum test uses the bounding sphere, which is coarser than the box, so it can
            // report boxes that are really outside.
            camera.BoundingFrustum.Contains(ref this.BoundingSphere, out result);

            return result != ContainmentType.Disjoint;
        }

        /// <summary>
        /// Determines intersects with the specified bounding frustum.
        /// </summary>
        /// <param name="boundingFrustum">The bounding frustum.</param>
        /// <returns>Whether intersects.</returns>
        public bool Intersects(ref BoundingFrustum boundingFrustum)
        {
            return this.BoundingBox.Intersects(boundingFrustum);
        }

        /// <summary>
        /// Determines intersects with the specified oterh bounding oriented box.
        /// </summary>
        /// <param name="boundingOrientedBox">The other bounding oriented box.</param>
        /// <returns>Whether intersects.</returns>
        public bool Intersects(ref BoundingOrientedBox boundingOrientedBox)
        {
            return this.BoundingBox.Intersects(ref boundingOrientedBox);
        }

        /// <summary>
        /// Determines intersects with the specified oterh bounding sphere.
        /// </summary>
        /// <param name="boundingSphere">The other bounding sphere.</param>
        /// <returns>Whether intersects.</returns>
        public bool Intersects(ref BoundingSphere boundingSphere)
        {
            return this.BoundingBox.Intersects(ref boundingSphere);
        }

        /// <summary>
        /// Determines intersects with the specified oterh bounding box.
        /// </summary>
        /// <param name="boundingBox">The other bounding boxs.</param>
        /// <returns>Whether intersects.</returns>
        public bool Intersects(ref BoundingBox boundingBox)
        {
            return this.BoundingBox.Intersects(ref boundingBox);
        }

        /// <summary>
        /// Determines intersects with the specified other plane.
        /// </summary>
        /// <param name="plane">The other plane.</param>
        /// <returns>Whether intersects.</returns>
        public PlaneIntersectionType Intersects(ref Plane plane)
        {
            return this.BoundingBox.Intersects(ref plane);
        }

        /// <summary>
        /// Determines intersects with the specified other ray.
        /// </summary>
        /// <param name="ray">The other ray.</param>
        /// <returns>Whether intersects.</returns>
        public float? Intersects(ref Ray ray)
        {
            return this.BoundingBox.Intersects(ref ray);
        }

        /// <summary>
        /// Updates the specified game time.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            // This runs first so that a refreshed model box resets the dirty flags before they are
            // checked.
            this.BoundingBoxInitialize();

            if (this.positionDirty || this.internalPosition != this.Transform3D.Position || this.internalQuaternion != this.Transform3D.Orientation)
            {
                this.positionDirty = false;
                this.internalPosition = this.Transform3D.Position;

                // The model box center is taken to world space through the full world transform.
                this.localCenter = Vector3.Transform(this.InitialBoundingBox.Center, this.Transform3D.WorldTransform);
                // The box center adds the center offset, but the sphere center does not.
                this.BoundingBox.Center = this.center + this.localCenter;
                this.BoundingSphere.Center = this.localCenter;
            }

            if (this.scaleDirty || this.internalScale != this.Transform3D.Scale)
            {
                this.scaleDirty = false;
                this.internalScale = this.Transform3D.Scale;

                // The extent is the model half extent times the transform scale times Size; Size
                // defaults to 1 on each axis.
                this.BoundingBox.HalfExtent = this.halfExtent * this.Transform3D.Scale * this.size;

                var maxHalfExtent = MathHelper.Max(ref this.BoundingBox.HalfExtent);
                // The radius is twice the largest half extent, the full largest side, so the
                // sphere always holds the box, with a generous margin.
                this.BoundingSphere.Radius = (maxHalfExtent * 2f);
            }

            // Only orientation is compared here; there is no dirty flag, so the first pass depends
            // on the starting quaternion differing.
            if (this.internalQuaternion != this.Transform3D.Orientation)
            {
                this.internalQuaternion = this.Transform3D.Orientation;
                this.BoundingBox.Orientation = this.Transform3D.Orientation;
            }
        }

        /// <summary>
        /// Resolve all dependencies of this component.
        /// </summary>
        protected internal override void ResolveDependencies()
        {
            // Clearing this forces the bounds to be rebuilt from the model on the next Update or
            // body creation.
            this.boundingInitialized = false;
            base.ResolveDependencies();
        }

        /// <summary>
        /// Initialize component resources (after initialized all attach reference)
        /// </summary>
        protected override void Initialize()
        {
            this.BoundingBox = BoundingOrientedBox.CreateFromBoundingBox(this.Model.BoundingBox);
        }

        /// <summary>
        /// Initialize bounding box.
        /// </summary>
        private void BoundingBoxInitialize()
        {
            // The bounds are rebuilt on the first call and whenever the model reports a refreshed
            // bounding box.
            if (!this.boundingInitialized || (this.Model != null && this.Model.BoundingBoxRefreshed))
            {
                // When boundingInitialized is false this reads Model without a null check, so a
                // Model is required.
                this.InitialBoundingBox = BoundingOrientedBox.CreateFromBoundingBox(this.Model.BoundingBox);

                this.BoundingBox = this.InitialBoundingBox;
                this.internalQuaternion = this.BoundingBox.Orientation;
                this.localCenter = this.BoundingBox.Center;
                this.halfExtent = this.BoundingBox.HalfExtent;

                float maxHalfExtent = MathHelper.Max(ref this.InitialBoundingBox.HalfExtent) * 2f;
                this.BoundingSphere = new BoundingSphere(this.localCenter, maxHalfExtent);

                this.boundingInitialized = true;
                // A rebuild resets the box to model space, so position and scale must be applied
                // again.
                this.positionDirty = true;
                this.scaleDirty = true;
            }
        }

        /// <summary>
        /// Creates the phy object.
        /// </summary>
        /// <param name="simulation">physic simulation.</param>
        /// <returns>PhysicBody representation.</returns>
        protected internal override PhysicsBody3D CreatePhysicObject(Simulation3D simulation)
        {
            // The bounds must be set before halfExtent and InitialBoundingBox are read below.
            this.BoundingBoxInitialize();

            // The full box size is twice the half extent times scale times Size, e.g. 0.5 * 2 * 2
            // * 1 = 2 on one axis.
            Vector3 boxSize = new Vector3(
                this.halfExtent.X * 2f * this.Transform3D.Scale.X * this.size.X,
                this.halfExtent.Y * 2f * this.Transform3D.Scale.Y * this.size.Y,
                this.halfExtent.Z * 2f * this.Transform3D.Scale.Z * this.size.Z);

            // The body offset uses the scale matrix and then the orientation, not the full world
            // transform that Update uses.
            Vector3.Transform(ref this.InitialBoundingBox.Center, ref this.Transform3D.ScaleMatrix, out this.localCenter);
            this.localCenter = Vector3.Transform(this.localCenter, Matrix.CreateFromQuaternion(this.Transform3D.Orientation));
            Vector3 pos = new Vector3(
                this.center.X + this.Transform3D.Position.X + this.localCenter.X,
                this.center.Y + this.Transform3D.Position.Y + this.localCenter.Y,
                this.center.Z + this.Transform3D.Position.Z + this.localCenter.Z);

            return simulation.CreateBox(pos, this.Transform3D.Orientation, boxSize);
        }
    }
}
