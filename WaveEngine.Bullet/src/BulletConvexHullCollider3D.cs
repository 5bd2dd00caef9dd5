using BulletSharp;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// Bullet mesh collider.
    /// </summary>
    public sealed class BulletConvexHullCollider3D : BulletCollider3D<ConvexHullShape>, IMeshColliderShape3D
    {
        private WaveEngine.Common.Graphics.Mesh mesh;
        private Vector3 size;
        private Vector3 localScaling;

        /// <summary>
        /// Determine if the model is pure convex or not.
        /// </summary>
        public bool Convex
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public Vector3 Size
        {
            get
            {
                return this.size;
            }

            set
            {
                this.size = value;
                this.RefreshShapeDimension();
            }
        }

        /// <summary>
        /// Gets or sets the local scaling.
        /// </summary>
        /// <value>
        /// The local scaling.
        /// </value>
        public override Vector3 LocalScaling
        {
            get
            {
                return this.localScaling;
            }

            set
            {
                this.localScaling = value;
                // Scaling is stored here and multiplied with Size, instead of being passed on to
                // the base property.
                this.RefreshShapeDimension();
            }
        }

        /// <summary>
        /// Convex hulls always request debug drawing.
        /// </summary>
        internal override bool DebugDraw
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the mesh.
        /// </summary>
        /// <value>
        /// The mesh.
        /// </value>
        public WaveEngine.Common.Graphics.Mesh Mesh
        {
            get
            {
                return this.mesh;
            }

            set
            {
                this.mesh = value;
                // Setting a mesh builds a new hull shape; UserObject and the current scaling are
                // applied to the new shape here.
                this.CreateShape();
                this.Shape.UserObject = this;
                this.RefreshShapeDimension();
                this.FireOnShapeInstanceChanged();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BulletConvexHullCollider3D" /> class.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        public BulletConvexHullCollider3D(WaveEngine.Common.Graphics.Mesh mesh)
        {
            this.mesh = mesh;
            this.localScaling = Vector3.One;
            this.size = Vector3.One;

            this.CreateShape();

            this.Shape.UserObject = this;
        }

        private void CreateShape()
        {
            // The hull reads positions straight from the vertex buffer, starting at the position
            // element's offset and stepping by the vertex stride.
            var positionElement = this.mesh.VertexBuffer.VertexBufferFormat.FindVertexElementIndexByUsage(VertexElementUsage.Position);
            int offset = 0;
            // With no position element the offset stays 0 and vertex data is read from the start
            // of each vertex.
            if (positionElement >= 0)
            {
                var el = this.mesh.VertexBuffer.VertexBufferFormat.VertexElements[positionElement];
                offset = el.Offset;
            }

            this.Shape = new ConvexHullShape(this.mesh.VertexBuffer.Data + offset, this.mesh.NumVertices, this.mesh.VertexBuffer.VertexBufferFormat.Stride);
        }

        internal override void RefreshShapeDimension()
        {
            // The effective scale is Size times LocalScaling per axis, e.g. size (2,1,1) and
            // scaling (1,3,1) give (2,3,1).
            this.Shape.LocalScaling = this.size * this.localScaling;
        }
    }
}
