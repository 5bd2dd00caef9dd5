/*
 * Turns a model's collision triangles into a triangle-mesh physics body and keeps an oriented box
 * in step with the entity for camera tests and debug drawing. Initialize requires collision data
 * and builds the box from the model's axis-aligned box. BoundingBoxInitialize rebuilds
 * InitialBoundingBox on first use or after the model's box is refreshed, and marks everything
 * dirty. Update then moves, resizes and re-orients the box only when the cached position, local
 * scale or orientation differ from the transform. CreatePhysicObject transforms a copy of the
 * vertices by the world transform once, when the body is created.
 */
#region Using Statements
using System;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;
#endregion

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Mesh Collider.
    /// </summary>
    public sealed class MeshCollider : Collider3D
    {
        /// <summary>
        /// Shared counter appended to each instance's name, giving MeshCollider0, MeshCollider1 and
        /// so on.
        /// </summary>
        private static int instances = 0;

        /// <summary>
        /// False until BoundingBoxInitialize runs; ResolveDependencies clears it again.
        /// </summary>
        private bool boundingInitialized;
        /// <summary>
        /// World-space box used by ContainIn and drawn by DrawDebugLines.
        /// </summary>
        private BoundingOrientedBox boundingBox;

        private Color lineColor;
        private Color boundingBoxLineColor;

        /// <summary>
        /// Gets or sets the debug line color of the triangles.
        /// </summary>
        /// <value>The debug line color of the triangles.</value>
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
        /// Gets or sets the debug line color of the bounding box.
        /// </summary>
        /// <value>The debug line color of the bounding box.</value>
        public Color DebugBoundingBoxLineColor
        {
            get
            {
                return this.boundingBoxLineColor;
            }

            set
            {
                this.boundingBoxLineColor = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MeshCollider"/> class.
        /// </summary>
        public MeshCollider()
            : base("MeshCollider" + instances++)
        {
            this.lineColor = Color.Red;
            this.boundingBoxLineColor = Color.Yellow;

            // Dirty from the start, so the first Update places and sizes the box.
            this.positionDirty = true;
            this.scaleDirty = true;
        }

        /// <summary>
        /// Initializes this component.
        /// </summary>
        protected override void Initialize()
        {
            // A model without collision data is rejected before any box or body is built.
            if (!this.Model.HasCollisionInfo)
            {
                throw new InvalidOperationException("MeshCollider component requires a Model with Collision information");
            }

            // The box built here is replaced on the first Update, because boundingInitialized is
            // still false.
            this.boundingBox = BoundingOrientedBox.CreateFromBoundingBox(this.Model.BoundingBox);
        }

        /// <summary>
        /// Checks if the collider is contained in the camera.
        /// </summary>
        /// <param name="camera">Target camera.</param>
        /// <returns>True if the collider is contained in the camera.</returns>
        public override bool ContainIn(Camera camera)
        {
            if (camera == null)
            {
                throw new ArgumentNullException("Camera cannot be null.");
            }

            // Here the box tests the frustum, the reverse of the capsule's test. Any result other
            // than Disjoint counts as contained.
            return this.boundingBox.Contains(camera.BoundingFrustum) != ContainmentType.Disjoint;
        }

        /// <summary>
        /// Draws the debug lines.
        /// </summary>
        /// <param name="lineBatch">The line batch.</param>
        public override void DrawDebugLines(LineBatch3D lineBatch)
        {
            Vector3[] vertices = this.Model.GetVertices();
            int[] indices = this.Model.GetIndices();

            // Reads the indices three at a time, so each triple forms one triangle. Each vertex is
            // placed with LocalTransform rather than the world transform.
            for (long i = 0; i < indices.Length; i += 3)
            {
                Vector3 vertex1 = Vector3.Transform(vertices[indices[i]], this.Transform3D.LocalTransform);
                Vector3 vertex2 = Vector3.Transform(vertices[indices[i + 1]], this.Transform3D.LocalTransform);
                Vector3 vertex3 = Vector3.Transform(vertices[indices[i + 2]], this.Transform3D.LocalTransform);
                lineBatch.DrawTriangle(ref vertex1, ref vertex2, ref vertex3, ref this.lineColor);
            }

            // The box is drawn after the triangles, in its own color.
            lineBatch.DrawBoundingOrientedBox(ref this.boundingBox, ref this.boundingBoxLineColor);
        }

        /// <summary>
        /// Creates the collision mesh for the physics simulation.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <returns>New mesh.</returns>
        protected internal override PhysicsBody3D CreatePhysicObject(Simulation3D simulation)
        {
            // Makes sure InitialBoundingBox exists before the body is built.
            this.BoundingBoxInitialize();
            Vector3[] vertices = this.Model.GetVertices();
            int[] indices = this.Model.GetIndices();

            // The transformed vertices go into a new array, so the model's vertex array is not
            // written.
            Vector3[] tranformedVertices = new Vector3[vertices.Length];
            Matrix transform = this.Transform3D.WorldTransform;
            Vector3.Transform(vertices, ref transform, tranformedVertices);

            PhysicsBody3D mesh = simulation.CreateTriangleMesh(tranformedVertices, indices);

            return mesh;
        }

        private void BoundingBoxInitialize()
        {
            // Runs on first use, or when the model reports a refreshed bounding box.
            if (!this.boundingInitialized || (this.Model != null && this.Model.BoundingBoxRefreshed))
            {
                // Bounding
                this.InitialBoundingBox = BoundingOrientedBox.CreateFromBoundingBox(this.Model.BoundingBox);
                this.boundingBox = this.InitialBoundingBox;
                this.positionDirty = true;
                this.scaleDirty = true;
                // A zero quaternion never equals a unit orientation, so the next Update sets the
                // box orientation.
                this.internalQuaternion = default(Quaternion);

                this.boundingInitialized = true;
            }
        }

        /// <summary>
        /// Updates the component.
        /// </summary>
        /// <param name="gameTime">The gameTime.</param>
        protected override void Update(TimeSpan gameTime)
        {
            this.BoundingBoxInitialize();
            // An orientation change also triggers a recentre, because rotating the world transform
            // moves the transformed box centre.
            if (this.positionDirty || this.internalPosition != this.Transform3D.Position || this.internalQuaternion != this.Transform3D.Orientation)
            {
                this.positionDirty = false;
                this.internalPosition = this.Transform3D.Position;
                this.boundingBox.Center = Vector3.Transform(this.InitialBoundingBox.Center, this.Transform3D.WorldTransform);
            }

            if (this.scaleDirty || this.internalScale != this.Transform3D.LocalScale)
            {
                this.scaleDirty = false;
                this.internalScale = this.Transform3D.LocalScale;
                // Half extents are scaled by LocalScale. For example, (1, 2, 1) × (2, 2, 2) gives
                // (2, 4, 2).
                this.boundingBox.HalfExtent = this.InitialBoundingBox.HalfExtent * this.Transform3D.LocalScale;
            }

            if (this.internalQuaternion != this.Transform3D.Orientation)
            {
                this.internalQuaternion = this.Transform3D.Orientation;
                this.boundingBox.Orientation = this.Transform3D.Orientation;
            }
        }

        /// <summary>
        /// Caches compared against the transform in Update, so unchanged frames skip the box
        /// updates.
        /// </summary>
        private bool scaleDirty;
        private bool positionDirty;
        private Quaternion internalQuaternion;
        private Vector3 internalPosition;
        private Vector3 internalScale;

        /// <summary>
        /// Resolves the dependencies.
        /// </summary>
        protected internal override void ResolveDependencies()
        {
            // Clears the flag so the next Update rebuilds the box from the model.
            this.boundingInitialized = false;
            base.ResolveDependencies();
        }
    }
}
