// Stand-in for the Box2D engine's collision shapes (b2Shape, b2CircleShape, b2PolygonShape,
// b2EdgeShape) as the native Box2D binding exposes them to WaveEngine.Box2D. The shapes keep
// their geometry and answer point, bounds and mass queries from it.
using System;
using System.Collections.Generic;

namespace Box2D
{
    /// <summary>
    /// Base of every collision shape. m_radius is the skin radius (the radius for circles).
    /// </summary>
    public abstract class b2Shape : IDisposable
    {
        /// <summary>
        /// Shape kinds.
        /// </summary>
        public enum Type
        {
            e_circle = 0,
            e_edge = 1,
            e_polygon = 2,
            e_chain = 3,
        }

        public float m_radius;

        /// <summary>
        /// Gets the number of child primitives.
        /// </summary>
        public abstract int GetChildCount();

        /// <summary>
        /// Tests a world point for containment in this shape placed at the given transform.
        /// </summary>
        public abstract bool TestPoint(b2Transform xf, b2Vec2 p);

        /// <summary>
        /// Writes into aabb the bounds of one child of this shape placed at the given transform.
        /// </summary>
        public abstract void ComputeAABB(b2AABB aabb, b2Transform xf, int childIndex);

        /// <summary>
        /// The stand-in holds no native memory, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        internal abstract void ComputeMass(b2MassData massData, float density);

        /// <summary>
        /// Fixtures keep their own copy of the shape.
        /// </summary>
        internal abstract b2Shape Clone();

        /// <summary>
        /// The shape's points in local space, counter-clockwise: one point for a circle, two for an
        /// edge, the hull for a polygon.
        /// </summary>
        internal abstract b2Vec2[] LocalPoints { get; }
    }

    /// <summary>
    /// A solid circle of radius m_radius centered at m_p.
    /// </summary>
    public class b2CircleShape : b2Shape
    {
        public b2Vec2 m_p;

        internal override b2Vec2[] LocalPoints => new[] { this.m_p };

        public override int GetChildCount() => 1;

        public override bool TestPoint(b2Transform xf, b2Vec2 p)
        {
            b2Vec2 center = b2MathUtil.Mul(xf, this.m_p);
            return b2MathUtil.DistanceSquared(center, p) <= this.m_radius * this.m_radius;
        }

        public override void ComputeAABB(b2AABB aabb, b2Transform xf, int childIndex)
        {
            b2Vec2 center = b2MathUtil.Mul(xf, this.m_p);
            aabb.lowerBound = new b2Vec2(center.x - this.m_radius, center.y - this.m_radius);
            aabb.upperBound = new b2Vec2(center.x + this.m_radius, center.y + this.m_radius);
        }

        internal override void ComputeMass(b2MassData massData, float density)
        {
            float radiusSquared = this.m_radius * this.m_radius;
            massData.mass = density * (float)Math.PI * radiusSquared;
            massData.center = this.m_p;
            massData.I = massData.mass * ((0.5f * radiusSquared) + b2MathUtil.Dot(this.m_p, this.m_p));
        }

        internal override b2Shape Clone()
        {
            return new b2CircleShape { m_radius = this.m_radius, m_p = this.m_p };
        }
    }

    /// <summary>
    /// A convex polygon, kept counter-clockwise with outward normals.
    /// </summary>
    public class b2PolygonShape : b2Shape
    {
        internal b2Vec2[] m_vertices = new b2Vec2[0];
        internal b2Vec2[] m_normals = new b2Vec2[0];
        internal b2Vec2 m_centroid;

        internal override b2Vec2[] LocalPoints => this.m_vertices;

        /// <summary>
        /// Makes this polygon the convex hull of the given points.
        /// </summary>
        public void Set(b2Vec2[] points)
        {
            this.SetVertices(ConvexHull(points));
        }

        /// <summary>
        /// Makes this polygon a box centered on the origin.
        /// </summary>
        public void SetAsBox(float hx, float hy)
        {
            this.SetVertices(new[] { new b2Vec2(-hx, -hy), new b2Vec2(hx, -hy), new b2Vec2(hx, hy), new b2Vec2(-hx, hy) });
        }

        /// <summary>
        /// Makes this polygon a box centered on center and rotated by angle radians.
        /// </summary>
        public void SetAsBox(float hx, float hy, b2Vec2 center, float angle)
        {
            var xf = new b2Transform(center, angle);
            this.SetVertices(new[]
            {
                b2MathUtil.Mul(xf, new b2Vec2(-hx, -hy)),
                b2MathUtil.Mul(xf, new b2Vec2(hx, -hy)),
                b2MathUtil.Mul(xf, new b2Vec2(hx, hy)),
                b2MathUtil.Mul(xf, new b2Vec2(-hx, hy)),
            });
        }

        public override int GetChildCount() => 1;

        public override bool TestPoint(b2Transform xf, b2Vec2 p)
        {
            if (this.m_vertices.Length < 3)
            {
                return false;
            }

            b2Vec2 local = b2MathUtil.InvMul(xf, p);
            for (int i = 0; i < this.m_vertices.Length; i++)
            {
                if (b2MathUtil.Dot(this.m_normals[i], b2MathUtil.Sub(local, this.m_vertices[i])) > 0)
                {
                    return false;
                }
            }

            return true;
        }

        public override void ComputeAABB(b2AABB aabb, b2Transform xf, int childIndex)
        {
            ComputePointsAABB(aabb, xf, this.m_vertices, this.m_radius);
        }

        internal override void ComputeMass(b2MassData massData, float density)
        {
            // Triangle fan about the first vertex; the inertia is first taken about that vertex,
            // then moved to the body origin.
            int count = this.m_vertices.Length;
            if (count < 3)
            {
                massData.mass = 0;
                massData.center = this.m_centroid;
                massData.I = 0;
                return;
            }

            b2Vec2 s = this.m_vertices[0];
            float area = 0;
            b2Vec2 center = new b2Vec2(0, 0);
            float inertia = 0;
            for (int i = 1; i < count - 1; i++)
            {
                b2Vec2 e1 = b2MathUtil.Sub(this.m_vertices[i], s);
                b2Vec2 e2 = b2MathUtil.Sub(this.m_vertices[i + 1], s);
                float d = b2MathUtil.Cross(e1, e2);
                float triangleArea = 0.5f * d;
                area += triangleArea;
                center = b2MathUtil.Add(center, b2MathUtil.Mul(triangleArea / 3f, b2MathUtil.Add(e1, e2)));

                float intx2 = (e1.x * e1.x) + (e2.x * e1.x) + (e2.x * e2.x);
                float inty2 = (e1.y * e1.y) + (e2.y * e1.y) + (e2.y * e2.y);
                inertia += (d / 12f) * (intx2 + inty2);
            }

            massData.mass = density * area;
            b2Vec2 localCenter = area > float.Epsilon ? b2MathUtil.Mul(1f / area, center) : new b2Vec2(0, 0);
            massData.center = b2MathUtil.Add(localCenter, s);
            massData.I = (density * inertia) + (massData.mass * (b2MathUtil.Dot(massData.center, massData.center) - b2MathUtil.Dot(localCenter, localCenter)));
        }

        internal override b2Shape Clone()
        {
            return new b2PolygonShape
            {
                m_radius = this.m_radius,
                m_vertices = (b2Vec2[])this.m_vertices.Clone(),
                m_normals = (b2Vec2[])this.m_normals.Clone(),
                m_centroid = this.m_centroid,
            };
        }

        internal static void ComputePointsAABB(b2AABB aabb, b2Transform xf, b2Vec2[] points, float radius)
        {
            if (points.Length == 0)
            {
                aabb.lowerBound = aabb.upperBound = xf.p;
                return;
            }

            b2Vec2 lower = b2MathUtil.Mul(xf, points[0]);
            b2Vec2 upper = lower;
            for (int i = 1; i < points.Length; i++)
            {
                b2Vec2 v = b2MathUtil.Mul(xf, points[i]);
                lower = new b2Vec2(Math.Min(lower.x, v.x), Math.Min(lower.y, v.y));
                upper = new b2Vec2(Math.Max(upper.x, v.x), Math.Max(upper.y, v.y));
            }

            aabb.lowerBound = new b2Vec2(lower.x - radius, lower.y - radius);
            aabb.upperBound = new b2Vec2(upper.x + radius, upper.y + radius);
        }

        private void SetVertices(b2Vec2[] vertices)
        {
            int count = vertices.Length;
            this.m_vertices = vertices;
            this.m_normals = new b2Vec2[count];
            b2Vec2 sum = new b2Vec2(0, 0);
            for (int i = 0; i < count; i++)
            {
                b2Vec2 edge = b2MathUtil.Sub(vertices[(i + 1) % count], vertices[i]);
                this.m_normals[i] = b2MathUtil.Normalize(new b2Vec2(edge.y, -edge.x));
                sum = b2MathUtil.Add(sum, vertices[i]);
            }

            var massData = new b2MassData();
            this.ComputeMass(massData, 1);
            this.m_centroid = massData.mass > float.Epsilon ? massData.center : (count > 0 ? b2MathUtil.Mul(1f / count, sum) : sum);
        }

        /// <summary>
        /// Counter-clockwise convex hull (monotone chain); collinear and repeated points are
        /// dropped.
        /// </summary>
        private static b2Vec2[] ConvexHull(b2Vec2[] points)
        {
            var sorted = new List<b2Vec2>(points);
            sorted.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            if (sorted.Count < 3)
            {
                return sorted.ToArray();
            }

            var hull = new b2Vec2[2 * sorted.Count];
            int k = 0;
            for (int i = 0; i < sorted.Count; i++)
            {
                while (k >= 2 && b2MathUtil.Cross(b2MathUtil.Sub(hull[k - 1], hull[k - 2]), b2MathUtil.Sub(sorted[i], hull[k - 2])) <= 0)
                {
                    k--;
                }

                hull[k++] = sorted[i];
            }

            for (int i = sorted.Count - 2, lower = k + 1; i >= 0; i--)
            {
                while (k >= lower && b2MathUtil.Cross(b2MathUtil.Sub(hull[k - 1], hull[k - 2]), b2MathUtil.Sub(sorted[i], hull[k - 2])) <= 0)
                {
                    k--;
                }

                hull[k++] = sorted[i];
            }

            var result = new b2Vec2[Math.Max(k - 1, 0)];
            Array.Copy(hull, result, result.Length);
            return result;
        }
    }

    /// <summary>
    /// A line segment from m_vertex1 to m_vertex2.
    /// </summary>
    public class b2EdgeShape : b2Shape
    {
        internal b2Vec2 m_vertex1;
        internal b2Vec2 m_vertex2;

        internal override b2Vec2[] LocalPoints => new[] { this.m_vertex1, this.m_vertex2 };

        /// <summary>
        /// Sets the two end points.
        /// </summary>
        public void Set(b2Vec2 v1, b2Vec2 v2)
        {
            this.m_vertex1 = v1;
            this.m_vertex2 = v2;
        }

        public override int GetChildCount() => 1;

        /// <summary>
        /// A segment has no area, so it contains no point.
        /// </summary>
        public override bool TestPoint(b2Transform xf, b2Vec2 p) => false;

        public override void ComputeAABB(b2AABB aabb, b2Transform xf, int childIndex)
        {
            b2PolygonShape.ComputePointsAABB(aabb, xf, this.LocalPoints, this.m_radius);
        }

        internal override void ComputeMass(b2MassData massData, float density)
        {
            massData.mass = 0;
            massData.center = b2MathUtil.Mul(0.5f, b2MathUtil.Add(this.m_vertex1, this.m_vertex2));
            massData.I = 0;
        }

        internal override b2Shape Clone()
        {
            return new b2EdgeShape { m_radius = this.m_radius, m_vertex1 = this.m_vertex1, m_vertex2 = this.m_vertex2 };
        }
    }
}
