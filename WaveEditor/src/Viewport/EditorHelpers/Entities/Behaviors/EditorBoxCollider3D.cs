using System;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    /// <summary>
    /// Represent an Bounding Box shape for entity picking.
    /// </summary>
    public class EditorBoxCollider3D : Behavior
    {
        /// <summary>
        /// The instance
        /// </summary>
        private static int instance;

        /// <summary>
        /// The initial bounding box
        /// </summary>
        internal BoundingOrientedBox InitialBoundingBox;

        /// <summary>
        /// The bounding box
        /// </summary>
        internal BoundingOrientedBox BoundingBox;

        /// <summary>
        /// The center, size and half extent of the box.
        /// </summary>
        private Vector3 center, size, halfExtent;

        /// <summary>
        /// The bounding initialized flag
        /// </summary>
        private bool boundingInitialized;
        private BaseModel model;

        private Quaternion internalQuaternion;
        private Vector3 internalPosition;
        private bool positionDirty;

        private Vector3 internalScale;

        private bool scaleDirty;

        private Vector3 localCenter;

        /// <summary>
        /// Gets or sets the transform 3d component.
        /// </summary>
        /// <value>
        /// The transform 3d.
        /// </value>
        [RequiredComponent]
        public Transform3D Transform3D { get; set; }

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
        /// <value>
        /// The size.
        /// </value>
        public Vector3 Size
        {
            set
            {
                this.scaleDirty = true;
                this.size = value;
            }

            get
            {
                return this.size;
            }
        }

        /// <summary>
        /// Each instance takes a new number from a shared counter, so every collider gets a
        /// distinct behavior name; the counter is not synchronized.
        /// </summary>
        public EditorBoxCollider3D() : base("editorBoxCollider" + (instance++), FamilyType.Math)
        {
            this.size = new Vector3(1);
            this.positionDirty = true;
            this.scaleDirty = true;
            this.center = Vector3.Zero;
        }

        /// <summary>
        /// Resolves the dependencies.
        /// </summary>
        protected override void ResolveDependencies()
        {
            // Cleared here so that the next update rebuilds the box from the model's current
            // bounds after dependencies are resolved again.
            this.boundingInitialized = false;
            base.ResolveDependencies();
            this.model = this.Owner.FindComponent<BaseModel>(false);
        }

        /// <summary>
        /// Initlaizes the bounding box
        /// </summary>
        protected override void Initialize()
        {
            if (this.model != null)
            {
                if (this.model.BoundingBox != null)
                {
                    this.BoundingBox = BoundingOrientedBox.CreateFromBoundingBox(this.model.BoundingBox.Value);
                }
            }
        }

        /// <summary>
        /// Loads the bounding box
        /// </summary>
        private void BoundingBoxInitialize()
        {
            // With no model, or a model that has no bounds yet, the box keeps its last value and
            // picking tests against it unchanged.
            if (this.model == null || !this.model.BoundingBox.HasValue)
            {
                return;
            }

            // Rebuilds on the first pass and again whenever the model reports new bounds, then
            // clears that flag so the rebuild runs once per refresh.
            if (!this.boundingInitialized || this.model.BoundingBoxRefreshed)
            {
                this.InitialBoundingBox = BoundingOrientedBox.CreateFromBoundingBox(this.model.BoundingBox.Value);

                this.BoundingBox = this.InitialBoundingBox;
                this.localCenter = this.BoundingBox.Center;
                this.halfExtent = this.BoundingBox.HalfExtent;

                this.boundingInitialized = true;
                // Both flags are forced so that the same update reapplies position and scale to
                // the rebuilt box; otherwise it would stay in model space until the transform
                // moved.
                this.positionDirty = true;
                this.scaleDirty = true;

                this.model.BoundingBoxRefreshed = false;
            }
        }

        /// <summary>
        /// Check for the intersection with a ray.
        /// </summary>
        /// <param name="ray">The ray.</param>
        /// <returns>
        /// The distance to the intersection, or null if there is none.
        /// </returns>
        public float? Intersects(ref Ray ray)
        {
            return this.BoundingBox.Intersects(ref ray);
        }

        /// <summary>
        /// Draws the debugs lines.
        /// </summary>
        /// <param name="lineBatch">The line batch.</param>
        public void DrawDebugLines(LineBatch3D lineBatch)
        {
            if (lineBatch == null)
            {
                throw new ArgumentNullException("lineBatch cannot be null.");
            }

            Color boundingBoxColor = Color.Red;
            lineBatch.DrawBoundingOrientedBox(ref this.BoundingBox, ref boundingBoxColor);
        }

        /// <summary>
        /// Update the component action.
        /// </summary>
        /// <param name="gameTime">The frame game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            this.BoundingBoxInitialize();

            // Position, rotation and scale changes are all checked, because the center is taken
            // from the full world transform.
            if (this.positionDirty || this.internalPosition != this.Transform3D.Position
                || this.internalQuaternion != this.Transform3D.Orientation
                || this.internalScale != this.Transform3D.Scale)
            {
                this.positionDirty = false;

                this.internalPosition = this.Transform3D.Position;
                // The model-space center goes through the world matrix, so an off-origin mesh
                // center follows rotation and scale; for example, a center of (0,1,0) with a scale
                // of 2 ends up 2 units above the entity.
                this.localCenter = Vector3.Transform(this.InitialBoundingBox.Center, this.Transform3D.WorldTransform);

                // The center field is added as a world-space offset after the transform, so it is
                // not rotated or scaled.
                this.BoundingBox.Center = this.center + this.localCenter;
            }

            if (this.scaleDirty || this.internalScale != this.Transform3D.Scale)
            {
                this.scaleDirty = false;
                this.internalScale = this.Transform3D.Scale;

                // Multiplied per component: a half extent of (1,1,1), a scale of (2,1,1) and a
                // size of (1,3,1) give (2,3,1).
                this.BoundingBox.HalfExtent = this.halfExtent * this.Transform3D.Scale * this.size;
            }

            // There is no dirty flag for orientation, so the box's own orientation is compared
            // with the transform's, which also covers a freshly rebuilt box.
            if (this.BoundingBox.Orientation != this.Transform3D.Orientation)
            {
                this.internalQuaternion = this.Transform3D.Orientation;

                this.BoundingBox.Orientation = this.Transform3D.Orientation;
            }
        }
    }
}
