// Stand-in for the BulletSharp binding's collision shapes that WaveEngine.Bullet uses
// (CollisionShape, ConvexShape, PolyhedralConvexShape, BoxShape, SphereShape, CapsuleShape,
// CylinderShape, ConeShape, EmptyShape, CompoundShape, ConvexHullShape, TriangleMesh, IndexedMesh,
// BvhTriangleMeshShape, ScaledBvhTriangleMeshShape). Each shape keeps its dimensions and answers
// bounds, containment, ray and inertia queries from them: primitives exactly, hulls and meshes by
// their bounds.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WaveEngine.Common.Math;

namespace BulletSharp
{
    /// <summary>
    /// Base of every collision shape.
    /// </summary>
    public abstract class CollisionShape : IDisposable
    {
        internal const float DefaultMargin = 0.04f;

        protected Vector3 localScaling = BM.One;
        private float margin = DefaultMargin;

        public virtual Vector3 LocalScaling
        {
            get => this.localScaling;
            set => this.localScaling = value;
        }

        public virtual float Margin
        {
            get => this.margin;
            set => this.margin = value;
        }

        public virtual bool IsConvex => false;

        public object UserObject { get; set; }

        /// <summary>
        /// Gets whether the shape occupies space; an empty shape is skipped by every query.
        /// </summary>
        internal virtual bool HasVolume => true;

        /// <summary>
        /// Diagonal inertia for the given mass: that of the shape's bounding box, or zero for a
        /// zero mass.
        /// </summary>
        public virtual Vector3 CalculateLocalInertia(float mass)
        {
            Vector3 min;
            Vector3 max;
            this.GetLocalBounds(out min, out max);
            Vector3 size = BM.Sub(max, min);
            float k = mass / 12f;
            return new Vector3(
                k * ((size.Y * size.Y) + (size.Z * size.Z)),
                k * ((size.X * size.X) + (size.Z * size.Z)),
                k * ((size.X * size.X) + (size.Y * size.Y)));
        }

        /// <summary>
        /// The stand-in holds no native memory, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Bounds in the shape's own space, scaling and margin included.
        /// </summary>
        internal abstract void GetLocalBounds(out Vector3 min, out Vector3 max);

        /// <summary>
        /// Whether a point in the shape's own space lies inside it (within tolerance); by default
        /// inside its bounds.
        /// </summary>
        internal virtual bool ContainsLocal(Vector3 p, float tolerance)
        {
            Vector3 min;
            Vector3 max;
            this.GetLocalBounds(out min, out max);
            return p.X >= min.X - tolerance && p.Y >= min.Y - tolerance && p.Z >= min.Z - tolerance
                && p.X <= max.X + tolerance && p.Y <= max.Y + tolerance && p.Z <= max.Z + tolerance;
        }

        /// <summary>
        /// First entry of a ray (in the shape's own space) into the shape, as a fraction of the
        /// segment from start to end, with the local normal there; by default against its bounds.
        /// </summary>
        internal virtual bool RayTestLocal(Vector3 start, Vector3 end, out float fraction, out Vector3 normal)
        {
            Vector3 min;
            Vector3 max;
            this.GetLocalBounds(out min, out max);
            return RayBox(start, end, min, max, out fraction, out normal);
        }

        /// <summary>
        /// World bounds of the shape placed at transform.
        /// </summary>
        internal void GetAabb(Matrix transform, out Vector3 min, out Vector3 max)
        {
            Vector3 localMin;
            Vector3 localMax;
            this.GetLocalBounds(out localMin, out localMax);
            BoundingBox bounds = BoundingBox.Transform(new BoundingBox(localMin, localMax), transform);
            min = bounds.Min;
            max = bounds.Max;
        }

        /// <summary>
        /// Slab test of the segment start-end against a box; a start inside the box is no entry.
        /// </summary>
        internal static bool RayBox(Vector3 start, Vector3 end, Vector3 min, Vector3 max, out float fraction, out Vector3 normal)
        {
            fraction = 0;
            normal = BM.Zero;
            Vector3 d = BM.Sub(end, start);
            float enter = float.MinValue;
            float exit = float.MaxValue;
            int enterAxis = -1;
            float enterSign = 0;
            for (int axis = 0; axis < 3; axis++)
            {
                float s = BM.Get(start, axis);
                float dir = BM.Get(d, axis);
                float lo = BM.Get(min, axis);
                float hi = BM.Get(max, axis);
                if (Math.Abs(dir) < 1e-12f)
                {
                    if (s < lo || s > hi)
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (lo - s) / dir;
                float t2 = (hi - s) / dir;
                float sign = -1;
                if (t1 > t2)
                {
                    float t = t1;
                    t1 = t2;
                    t2 = t;
                    sign = 1;
                }

                if (t1 > enter)
                {
                    enter = t1;
                    enterAxis = axis;
                    enterSign = sign;
                }

                exit = Math.Min(exit, t2);
            }

            if (enterAxis < 0 || enter > exit || enter < 0 || enter > 1)
            {
                return false;
            }

            fraction = enter;
            normal = BM.Set(BM.Zero, enterAxis, enterSign);
            return true;
        }
    }

    /// <summary>
    /// A convex shape.
    /// </summary>
    public abstract class ConvexShape : CollisionShape
    {
        public override bool IsConvex => true;
    }

    /// <summary>
    /// A convex shape described by implicit dimensions.
    /// </summary>
    public abstract class ConvexInternalShape : ConvexShape
    {
        protected Vector3 implicitShapeDimensions;

        /// <summary>
        /// Gets or sets the dimensions the shape is built from (half extents less the margin for
        /// boxes and cylinders, radius and half height for capsules).
        /// </summary>
        public Vector3 ImplicitShapeDimensions
        {
            get => this.implicitShapeDimensions;
            set => this.implicitShapeDimensions = value;
        }

        /// <summary>
        /// Rescales the dimensions from the old scaling to the new one; the margin stays.
        /// </summary>
        public override Vector3 LocalScaling
        {
            get => this.localScaling;
            set
            {
                Vector3 unscaled = BM.Div(BM.Add(this.implicitShapeDimensions, BM.Mul(BM.One, this.Margin)), this.localScaling);
                this.implicitShapeDimensions = BM.Sub(BM.Mul(unscaled, value), BM.Mul(BM.One, this.Margin));
                this.localScaling = value;
            }
        }
    }

    /// <summary>
    /// A convex shape with flat faces.
    /// </summary>
    public abstract class PolyhedralConvexShape : ConvexInternalShape
    {
        /// <summary>
        /// Whether a point in the shape's space lies inside it, within tolerance.
        /// </summary>
        public bool IsInsideRef(ref Vector3 pt, float tolerance)
        {
            return this.ContainsLocal(pt, tolerance);
        }
    }

    /// <summary>
    /// A box centered on the origin; half extents are the implicit dimensions plus the margin.
    /// </summary>
    public class BoxShape : PolyhedralConvexShape
    {
        public BoxShape(float boxHalfExtent)
        {
            this.implicitShapeDimensions = BM.Sub(new Vector3(boxHalfExtent, boxHalfExtent, boxHalfExtent), BM.Mul(BM.One, this.Margin));
        }

        /// <summary>
        /// Keeps the half extents when the margin changes.
        /// </summary>
        public override float Margin
        {
            get => base.Margin;
            set
            {
                Vector3 halfExtents = BM.Add(this.implicitShapeDimensions, BM.Mul(BM.One, base.Margin));
                base.Margin = value;
                this.implicitShapeDimensions = BM.Sub(halfExtents, BM.Mul(BM.One, value));
            }
        }

        internal override void GetLocalBounds(out Vector3 min, out Vector3 max)
        {
            max = BM.Add(this.implicitShapeDimensions, BM.Mul(BM.One, this.Margin));
            min = BM.Mul(max, -1);
        }
    }

    /// <summary>
    /// A sphere centered on the origin.
    /// </summary>
    public class SphereShape : ConvexInternalShape
    {
        public SphereShape(float radius)
        {
            this.SetUnscaledRadius(radius);
        }

        internal float Radius => this.implicitShapeDimensions.X * this.localScaling.X;

        /// <summary>
        /// The sphere's scaling multiplies this radius.
        /// </summary>
        public override Vector3 LocalScaling
        {
            get => this.localScaling;
            set => this.localScaling = value;
        }

        public void SetUnscaledRadius(float radius)
        {
            this.implicitShapeDimensions = new Vector3(radius, radius, radius);
        }

        public override Vector3 CalculateLocalInertia(float mass)
        {
            float i = 0.4f * mass * this.Radius * this.Radius;
            return new Vector3(i, i, i);
        }

        internal override void GetLocalBounds(out Vector3 min, out Vector3 max)
        {
            float r = this.Radius;
            max = new Vector3(r, r, r);
            min = BM.Mul(max, -1);
        }

        internal override bool ContainsLocal(Vector3 p, float tolerance)
        {
            return BM.Length(p) <= this.Radius + tolerance;
        }

        internal override bool RayTestLocal(Vector3 start, Vector3 end, out float fraction, out Vector3 normal)
        {
            return RaySphere(start, end, BM.Zero, this.Radius, out fraction, out normal);
        }

        internal static bool RaySphere(Vector3 start, Vector3 end, Vector3 center, float radius, out float fraction, out Vector3 normal)
        {
            fraction = 0;
            normal = BM.Zero;
            Vector3 d = BM.Sub(end, start);
            Vector3 m = BM.Sub(start, center);
            float a = BM.Dot(d, d);
            float b = BM.Dot(m, d);
            float c = BM.Dot(m, m) - (radius * radius);
            if (a < 1e-12f || c <= 0)
            {
                return false;
            }

            float discriminant = (b * b) - (a * c);
            if (discriminant < 0)
            {
                return false;
            }

            float t = (-b - (float)Math.Sqrt(discriminant)) / a;
            if (t < 0 || t > 1)
            {
                return false;
            }

            fraction = t;
            normal = BM.Normalize(BM.Add(m, BM.Mul(d, t)));
            return true;
        }
    }

    /// <summary>
    /// A capsule along Y: a cylinder of the implicit half height capped by two half spheres of the
    /// implicit radius.
    /// </summary>
    public class CapsuleShape : ConvexInternalShape
    {
        public CapsuleShape(float radius, float height)
        {
            this.implicitShapeDimensions = new Vector3(radius, 0.5f * height, radius);
        }

        /// <summary>
        /// Radius and half height follow the change of scaling.
        /// </summary>
        public override Vector3 LocalScaling
        {
            get => this.localScaling;
            set
            {
                this.implicitShapeDimensions = BM.Mul(BM.Div(this.implicitShapeDimensions, this.localScaling), value);
                this.localScaling = value;
            }
        }

        private float Radius => this.implicitShapeDimensions.X;

        private float HalfHeight => this.implicitShapeDimensions.Y;

        internal override void GetLocalBounds(out Vector3 min, out Vector3 max)
        {
            max = new Vector3(this.Radius, this.HalfHeight + this.Radius, this.Radius);
            min = BM.Mul(max, -1);
        }

        internal override bool ContainsLocal(Vector3 p, float tolerance)
        {
            float y = Math.Max(-this.HalfHeight, Math.Min(this.HalfHeight, p.Y));
            return BM.Length(BM.Sub(p, new Vector3(0, y, 0))) <= this.Radius + tolerance;
        }
    }

    /// <summary>
    /// A cylinder along Y; half extents are the implicit dimensions plus the margin.
    /// </summary>
    public class CylinderShape : ConvexInternalShape
    {
        public CylinderShape(float halfExtentX, float halfExtentY, float halfExtentZ)
        {
            this.implicitShapeDimensions = BM.Sub(new Vector3(halfExtentX, halfExtentY, halfExtentZ), BM.Mul(BM.One, this.Margin));
        }

        internal override void GetLocalBounds(out Vector3 min, out Vector3 max)
        {
            max = BM.Add(this.implicitShapeDimensions, BM.Mul(BM.One, this.Margin));
            min = BM.Mul(max, -1);
        }

        internal override bool ContainsLocal(Vector3 p, float tolerance)
        {
            Vector3 min;
            Vector3 max;
            this.GetLocalBounds(out min, out max);
            float rx = max.X + tolerance;
            float rz = max.Z + tolerance;
            return Math.Abs(p.Y) <= max.Y + tolerance && rx > 0 && rz > 0 && (((p.X * p.X) / (rx * rx)) + ((p.Z * p.Z) / (rz * rz))) <= 1;
        }
    }

    /// <summary>
    /// A cone along Y centered on the middle of its height, apex up.
    /// </summary>
    public class ConeShape : ConvexInternalShape
    {
        public ConeShape(float radius, float height)
        {
            this.Radius = radius;
            this.Height = height;
        }

        public float Radius { get; set; }

        public float Height { get; set; }

        /// <summary>
        /// The cone's scaling multiplies its radius and height.
        /// </summary>
        public override Vector3 LocalScaling
        {
            get => this.localScaling;
            set => this.localScaling = value;
        }

        internal override void GetLocalBounds(out Vector3 min, out Vector3 max)
        {
            max = new Vector3(this.Radius * this.localScaling.X, 0.5f * this.Height * this.localScaling.Y, this.Radius * this.localScaling.Z);
            min = BM.Mul(max, -1);
        }

        internal override bool ContainsLocal(Vector3 p, float tolerance)
        {
            float halfHeight = 0.5f * this.Height * this.localScaling.Y;
            if (Math.Abs(p.Y) > halfHeight + tolerance || halfHeight <= 0)
            {
                return false;
            }

            float radiusAtY = this.Radius * this.localScaling.X * (halfHeight - p.Y) / (2 * halfHeight);
            return Math.Sqrt((p.X * p.X) + (p.Z * p.Z)) <= radiusAtY + tolerance;
        }
    }

    /// <summary>
    /// A shape that occupies no space.
    /// </summary>
    public class EmptyShape : CollisionShape
    {
        internal override bool HasVolume => false;

        public override Vector3 CalculateLocalInertia(float mass) => BM.Zero;

        internal override void GetLocalBounds(out Vector3 min, out Vector3 max)
        {
            min = max = BM.Zero;
        }

        internal override bool ContainsLocal(Vector3 p, float tolerance) => false;

        internal override bool RayTestLocal(Vector3 start, Vector3 end, out float fraction, out Vector3 normal)
        {
            fraction = 0;
            normal = BM.Zero;
            return false;
        }
    }

    /// <summary>
    /// One child of a compound shape.
    /// </summary>
    public class CompoundShapeChild
    {
        internal CompoundShapeChild(Matrix transform, CollisionShape childShape)
        {
            this.Transform = transform;
            this.ChildShape = childShape;
        }

        public CollisionShape ChildShape { get; }

        internal Matrix Transform { get; set; }
    }

    /// <summary>
    /// Several shapes, each at its own transform. Removing a child moves the last child into its
    /// place.
    /// </summary>
    public class CompoundShape : CollisionShape
    {
        private readonly List<CompoundShapeChild> children;

        public CompoundShape(bool enableDynamicAabbTree, int initialChildCapacity)
        {
            this.children = new List<CompoundShapeChild>(Math.Max(0, initialChildCapacity));
        }

        public IReadOnlyList<CompoundShapeChild> ChildList => this.children;

        public int NumChildShapes => this.children.Count;

        internal override bool HasVolume
        {
            get
            {
                foreach (CompoundShapeChild child in this.children)
                {
                    if (child.ChildShape.HasVolume)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void AddChildShape(Matrix localTransform, CollisionShape shape)
        {
            this.children.Add(new CompoundShapeChild(localTransform, shape));
        }

        public CollisionShape GetChildShape(int index) => this.children[index].ChildShape;

        public void RemoveChildShapeByIndex(int childShapeIndex)
        {
            int last = this.children.Count - 1;
            this.children[childShapeIndex] = this.children[last];
            this.children.RemoveAt(last);
        }

        public void UpdateChildTransform(int childIndex, Matrix newChildTransform, bool shouldRecalculateLocalAabb)
        {
            this.children[childIndex].Transform = newChildTransform;
        }

        /// <summary>
        /// Transform of a child in the compound's space, with the compound's scaling applied to its
        /// position.
        /// </summary>
        internal Matrix ChildTransform(int index)
        {
            Matrix t = this.children[index].Transform;
            return BM.WithTranslation(t, BM.Mul(BM.GetTranslation(t), this.localScaling));
        }

        internal override void GetLocalBounds(out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            bool any = false;
            for (int i = 0; i < this.children.Count; i++)
            {
                CollisionShape child = this.children[i].ChildShape;
                if (!child.HasVolume)
                {
                    continue;
                }

                Vector3 childMin;
                Vector3 childMax;
                child.GetAabb(this.ChildTransform(i), out childMin, out childMax);
                min = BM.Min(min, childMin);
                max = BM.Max(max, childMax);
                any = true;
            }

            if (!any)
            {
                min = max = BM.Zero;
            }
        }

        internal override bool ContainsLocal(Vector3 p, float tolerance)
        {
            for (int i = 0; i < this.children.Count; i++)
            {
                if (this.ChildContains(i, p, tolerance))
                {
                    return true;
                }
            }

            return false;
        }

        internal bool ChildContains(int index, Vector3 p, float tolerance)
        {
            Vector3 local = BM.TransformPoint(p, BM.Invert(this.ChildTransform(index)));
            return this.children[index].ChildShape.HasVolume && this.children[index].ChildShape.ContainsLocal(local, tolerance);
        }
    }

    /// <summary>
    /// The convex hull of a point cloud, answered by the bounds of its points.
    /// </summary>
    public class ConvexHullShape : PolyhedralConvexShape
    {
        private readonly List<Vector3> points = new List<Vector3>();

        /// <summary>
        /// Copies numPoints points of three floats each, stride bytes apart.
        /// </summary>
        public ConvexHullShape(IntPtr points, int numPoints, int stride)
        {
            if (points != IntPtr.Zero)
            {
                var xyz = new float[3];
                for (int i = 0; i < numPoints; i++)
                {
                    Marshal.Copy(points + (i * stride), xyz, 0, 3);
                    this.points.Add(new Vector3(xyz[0], xyz[1], xyz[2]));
                }
            }
        }

        /// <summary>
        /// The hull's scaling multiplies its points.
        /// </summary>
        public override Vector3 LocalScaling
        {
            get => this.localScaling;
            set => this.localScaling = value;
        }

        internal override void GetLocalBounds(out Vector3 min, out Vector3 max)
        {
            PointBounds(this.points, this.localScaling, out min, out max);
            min = BM.Sub(min, BM.Mul(BM.One, this.Margin));
            max = BM.Add(max, BM.Mul(BM.One, this.Margin));
        }

        internal static void PointBounds(List<Vector3> points, Vector3 scaling, out Vector3 min, out Vector3 max)
        {
            if (points.Count == 0)
            {
                min = max = BM.Zero;
                return;
            }

            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (Vector3 point in points)
            {
                Vector3 p = BM.Mul(point, scaling);
                min = BM.Min(min, p);
                max = BM.Max(max, p);
            }
        }
    }

    /// <summary>
    /// Where an indexed triangle mesh lies in memory.
    /// </summary>
    public class IndexedMesh
    {
        public int NumTriangles { get; set; }

        public IntPtr TriangleIndexBase { get; set; }

        public int TriangleIndexStride { get; set; }

        public int NumVertices { get; set; }

        public IntPtr VertexBase { get; set; }

        public int VertexStride { get; set; }

        public PhyScalarType VertexType { get; set; }
    }

    /// <summary>
    /// A set of indexed meshes.
    /// </summary>
    public class TriangleMesh
    {
        internal readonly List<IndexedMesh> Meshes = new List<IndexedMesh>();

        public TriangleMesh(bool use32BitIndices, bool use4ComponentVertices)
        {
        }

        public void AddIndexedMesh(IndexedMesh mesh, PhyScalarType indexType)
        {
            this.Meshes.Add(mesh);
        }
    }

    /// <summary>
    /// A static triangle mesh, answered by the bounds of its vertices (read when it is built).
    /// </summary>
    public class BvhTriangleMeshShape : CollisionShape
    {
        internal readonly List<Vector3> Vertices = new List<Vector3>();

        public BvhTriangleMeshShape(TriangleMesh meshInterface, bool useQuantizedAabbCompression, bool buildBvh)
        {
            var xyz = new float[3];
            foreach (IndexedMesh mesh in meshInterface.Meshes)
            {
                if (mesh.VertexBase == IntPtr.Zero || mesh.VertexType != PhyScalarType.PhyFloat)
                {
                    continue;
                }

                for (int i = 0; i < mesh.NumVertices; i++)
                {
                    Marshal.Copy(mesh.VertexBase + (i * mesh.VertexStride), xyz, 0, 3);
                    this.Vertices.Add(new Vector3(xyz[0], xyz[1], xyz[2]));
                }
            }
        }

        internal override bool HasVolume => this.Vertices.Count > 0;

        public override Vector3 CalculateLocalInertia(float mass) => BM.Zero;

        internal override void GetLocalBounds(out Vector3 min, out Vector3 max)
        {
            ConvexHullShape.PointBounds(this.Vertices, this.localScaling, out min, out max);
        }
    }

    /// <summary>
    /// A triangle mesh shape shown at another scaling.
    /// </summary>
    public class ScaledBvhTriangleMeshShape : CollisionShape
    {
        public ScaledBvhTriangleMeshShape(BvhTriangleMeshShape childShape, Vector3 localScaling)
        {
            this.ChildShape = childShape;
            this.localScaling = localScaling;
        }

        public BvhTriangleMeshShape ChildShape { get; }

        internal override bool HasVolume => this.ChildShape.HasVolume;

        public override Vector3 CalculateLocalInertia(float mass) => BM.Zero;

        internal override void GetLocalBounds(out Vector3 min, out Vector3 max)
        {
            ConvexHullShape.PointBounds(this.ChildShape.Vertices, BM.Mul(this.localScaling, this.ChildShape.LocalScaling), out min, out max);
        }
    }
}
