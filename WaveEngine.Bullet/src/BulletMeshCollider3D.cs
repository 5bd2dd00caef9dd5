/*
 * Builds a triangle-mesh collider from an engine Mesh. Bullet is pointed at the mesh's vertex data
 * and at its pinned index array, and the result is wrapped in a scaled BVH shape. A GCHandle keeps
 * the index array pinned; it is freed and taken again each time the shape is rebuilt, and freed on
 * Dispose. Scaling is tracked apart from the shape. InternalShape returns the unscaled BVH child
 * while scaling is One and the scaled wrapper otherwise. When that choice flips, RefreshScaling
 * fires a shape-instance change so a parent compound swaps in the new child.
 */
using System;
using System.Runtime.InteropServices;
using BulletSharp;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    public sealed class BulletMeshCollider3D : BulletCollider3D<ScaledBvhTriangleMeshShape>, IMeshColliderShape3D
    {
        private Mesh mesh;

        private TriangleMesh triangleMesh;
        /// <summary>
        /// Pins the index array so the garbage collector cannot move it while Bullet holds its
        /// address.
        /// </summary>
        private GCHandle indexBufferGCHandle;

        private Vector3 size;

        /// <summary>
        /// Kept here because InternalShape compares it with One to choose between the wrapper and
        /// its child.
        /// </summary>
        private Vector3 scaling;

        public bool Convex { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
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

        /// <inheritdoc/>
        internal override bool DebugDraw
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the mesh.
        /// </summary>
        /// <value>
        /// The mesh.
        /// </value>
        public Mesh Mesh
        {
            get
            {
                return this.mesh;
            }

            set
            {
                // Rebuilds the shape for the new mesh and then notifies listeners so a parent
                // compound replaces its child.
                this.mesh = value;
                this.CreateShape();
                this.FireOnShapeInstanceChanged();
            }
        }

        /// <inheritdoc/>
        public override Vector3 LocalScaling
        {
            get
            {
                return this.scaling;
            }

            set
            {
                this.RefreshScaling(value);
            }
        }

        /// <inheritdoc/>
        internal override CollisionShape InternalShape
        {
            get
            {
                // At unit scale the bare BVH shape is used directly; any other scale needs the
                // scaled wrapper.
                if (this.scaling == Vector3.One)
                {
                    return this.Shape.ChildShape;
                }

                return this.Shape;
            }
        }

        public BulletMeshCollider3D(Mesh mesh)
        {
            this.mesh = mesh;
            this.scaling = Vector3.One;

            this.CreateShape();
            this.Shape.UserObject = this;
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            this.indexBufferGCHandle.Free();

            base.Dispose();
        }

        private void CreateShape()
        {
            // In BulletSharp, the two false flags select 16-bit indices and three-component
            // vertices, matching PhyShort below.
            this.triangleMesh = new TriangleMesh(false, false);
            // The previous pin is released before the new index array is pinned, so rebuilding
            // does not leave old arrays pinned.
            if (this.indexBufferGCHandle.IsAllocated)
            {
                this.indexBufferGCHandle.Free();
            }

            this.indexBufferGCHandle = GCHandle.Alloc(this.mesh.IndexBuffer.Data, GCHandleType.Pinned);
            IntPtr indexBufferPtr = Marshal.UnsafeAddrOfPinnedArrayElement(this.mesh.IndexBuffer.Data, 0);
            // Without a position element, no indexed mesh is added and the BVH is built from an
            // empty triangle mesh.
            int positionChannel = this.mesh.VertexBuffer.VertexBufferFormat.FindVertexElementIndexByUsage(VertexElementUsage.Position);

            if (positionChannel >= 0)
            {
                VertexElementProperties properties = this.mesh.VertexBuffer.VertexBufferFormat.VertexElements[positionChannel];
                PrimitiveType type = this.mesh.PrimitiveType;
                int strideValue = this.mesh.VertexBuffer.VertexBufferFormat.Stride;

                // VertexBase is moved by the position element's offset, so each step of one vertex
                // stride lands on a position.
                IndexedMesh indexedMesh = new IndexedMesh
                {
                    NumVertices = this.mesh.NumVertices,
                    NumTriangles = this.mesh.NumPrimitives,
                    VertexStride = strideValue,
                    VertexBase = this.mesh.VertexBuffer.Data + properties.Offset,
                    VertexType = PhyScalarType.PhyFloat,
                    TriangleIndexBase = indexBufferPtr
            };

                // TriangleIndexStride is the byte distance between consecutive primitives in the
                // 16-bit index buffer. In a triangle list, each triangle has three 2-byte indices,
                // so the stride is 6 and triangle 5 starts at byte 30. A line list uses 4, for two
                // indices per primitive. Strips and the other types advance one index, 2 bytes.
                switch (type)
                {
                    case PrimitiveType.TriangleList:
                        indexedMesh.TriangleIndexStride = 6;
                        break;

                    case PrimitiveType.PointList:
                        indexedMesh.TriangleIndexStride = 2;
                        break;

                    case PrimitiveType.TriangleStrip:
                        indexedMesh.TriangleIndexStride = 2;
                        break;

                    case PrimitiveType.LineList:
                        indexedMesh.TriangleIndexStride = 4;
                        break;

                    case PrimitiveType.LineStrip:
                        indexedMesh.TriangleIndexStride = 2;
                        break;

                    default:
                        indexedMesh.TriangleIndexStride = 2;
                        break;
                }

                this.triangleMesh.AddIndexedMesh(indexedMesh, PhyScalarType.PhyShort);
            }

            // The two true flags ask for quantized AABB compression and for the BVH to be built
            // now; the current scaling is applied.
            this.Shape = new ScaledBvhTriangleMeshShape(new BvhTriangleMeshShape(this.triangleMesh, true, true), this.scaling);
            // Both the child and the wrapper carry this collider, so either shape returned by
            // InternalShape maps back to it.
            this.Shape.ChildShape.UserObject = this;
            this.Shape.UserObject = this;
        }

        internal override BulletCollider3D GetConvexShape()
        {
            // Returning null makes a parent compound skip this collider when it looks for a convex
            // shape.
            return null;
        }

        internal override void RefreshShapeDimension()
        {
        }

        private void RefreshScaling(Vector3 newScale)
        {
            // The shape is captured before the change. For example, going from One to (2,2,2)
            // moves InternalShape from the BVH child to the wrapper. In that case the instance
            // event fires first and then the scaling event.
            CollisionShape previousInternalShape = this.InternalShape;

            this.scaling = newScale;
            this.Shape.LocalScaling = newScale;

            if (previousInternalShape != this.InternalShape)
            {
                this.FireOnShapeInstanceChanged();
            }

            this.FireOnLocalScalingChanged();
        }
    }
}
