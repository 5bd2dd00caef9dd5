// Stand-in for the Box2D engine's narrow-phase queries (b2Manifold, b2WorldManifold and the
// b2Collide* functions of the static class Box2D) as the native Box2D binding exposes them to
// WaveEngine.Box2D. Overlap of two convex shapes (with their skin radius) is found by
// separating axes, and the touching points by clipping the incident edge; nothing is solved.
using System;

namespace Box2D
{
    /// <summary>
    /// Result of a shape-against-shape test: pointCount is 0 when the shapes do not touch.
    /// </summary>
    public class b2Manifold
    {
        public int pointCount;

        internal b2Vec2[] worldPoints = new b2Vec2[2];
        internal b2Vec2 worldNormal;
    }

    /// <summary>
    /// A manifold in world coordinates: the normal points from shape A to shape B.
    /// </summary>
    public class b2WorldManifold
    {
        public b2Vec2 normal;
        public b2Vec2[] points = new b2Vec2[2];
    }

    /// <summary>
    /// The engine's free functions.
    /// </summary>
    public static class Box2D
    {
        public static bool b2TestOverlap(b2AABB a, b2AABB b)
        {
            return a.Overlaps(b);
        }

        public static void b2CollideCircles(b2Manifold manifold, b2CircleShape circleA, b2Transform xfA, b2CircleShape circleB, b2Transform xfB)
        {
            b2Narrowphase.Collide(manifold, circleA, xfA, circleB, xfB);
        }

        public static void b2CollidePolygonAndCircle(b2Manifold manifold, b2PolygonShape polygonA, b2Transform xfA, b2CircleShape circleB, b2Transform xfB)
        {
            b2Narrowphase.Collide(manifold, polygonA, xfA, circleB, xfB);
        }

        public static void b2CollidePolygons(b2Manifold manifold, b2PolygonShape polygonA, b2Transform xfA, b2PolygonShape polygonB, b2Transform xfB)
        {
            b2Narrowphase.Collide(manifold, polygonA, xfA, polygonB, xfB);
        }
    }

    /// <summary>
    /// Overlap test of two convex point sets with skin radii.
    /// </summary>
    internal static class b2Narrowphase
    {
        public static void Collide(b2Manifold manifold, b2Shape shapeA, b2Transform xfA, b2Shape shapeB, b2Transform xfB)
        {
            manifold.pointCount = 0;
            b2Vec2[] a = ToWorld(shapeA.LocalPoints, xfA);
            b2Vec2[] b = ToWorld(shapeB.LocalPoints, xfB);
            float rA = shapeA.m_radius;
            float rB = shapeB.m_radius;
            if (a.Length == 0 || b.Length == 0)
            {
                return;
            }

            if (a.Length == 1 && b.Length == 1)
            {
                PointAgainstPoint(manifold, a[0], rA, b[0], rB);
            }
            else if (b.Length == 1)
            {
                PointAgainstConvex(manifold, a, rA, b[0], rB, false);
            }
            else if (a.Length == 1)
            {
                PointAgainstConvex(manifold, b, rB, a[0], rA, true);
            }
            else
            {
                ConvexAgainstConvex(manifold, a, rA, b, rB);
            }
        }

        private static b2Vec2[] ToWorld(b2Vec2[] points, b2Transform xf)
        {
            var result = new b2Vec2[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                result[i] = b2MathUtil.Mul(xf, points[i]);
            }

            return result;
        }

        private static void PointAgainstPoint(b2Manifold manifold, b2Vec2 cA, float rA, b2Vec2 cB, float rB)
        {
            b2Vec2 d = b2MathUtil.Sub(cB, cA);
            float distance = b2MathUtil.Length(d);
            if (distance > rA + rB)
            {
                return;
            }

            b2Vec2 normal = distance > float.Epsilon ? b2MathUtil.Mul(1f / distance, d) : new b2Vec2(0, 1);
            b2Vec2 surfaceA = b2MathUtil.Add(cA, b2MathUtil.Mul(rA, normal));
            b2Vec2 surfaceB = b2MathUtil.Sub(cB, b2MathUtil.Mul(rB, normal));
            manifold.pointCount = 1;
            manifold.worldNormal = normal;
            manifold.worldPoints[0] = b2MathUtil.Mul(0.5f, b2MathUtil.Add(surfaceA, surfaceB));
        }

        /// <summary>
        /// A point with radius (a circle) against a segment or polygon. The normal is computed from
        /// the polygon to the circle and flipped when the circle is shape A.
        /// </summary>
        private static void PointAgainstConvex(b2Manifold manifold, b2Vec2[] poly, float rPoly, b2Vec2 center, float rCircle, bool circleIsA)
        {
            b2Vec2 normal;
            float separation;
            if (poly.Length >= 3 && Inside(poly, center, out separation, out normal))
            {
                // Deepest face: the normal is that face's outward normal.
            }
            else
            {
                b2Vec2 closest = ClosestPointOnBoundary(poly, center);
                b2Vec2 d = b2MathUtil.Sub(center, closest);
                separation = b2MathUtil.Length(d);
                normal = separation > float.Epsilon ? b2MathUtil.Mul(1f / separation, d) : new b2Vec2(0, 1);
            }

            if (separation > rPoly + rCircle)
            {
                return;
            }

            b2Vec2 surfaceCircle = b2MathUtil.Sub(center, b2MathUtil.Mul(rCircle, normal));
            b2Vec2 surfacePoly = b2MathUtil.Sub(center, b2MathUtil.Mul(separation - rPoly, normal));
            manifold.pointCount = 1;
            manifold.worldNormal = circleIsA ? b2MathUtil.Mul(-1, normal) : normal;
            manifold.worldPoints[0] = b2MathUtil.Mul(0.5f, b2MathUtil.Add(surfaceCircle, surfacePoly));
        }

        private static bool Inside(b2Vec2[] poly, b2Vec2 p, out float separation, out b2Vec2 normal)
        {
            separation = float.MinValue;
            normal = new b2Vec2(0, 1);
            for (int i = 0; i < poly.Length; i++)
            {
                b2Vec2 n = FaceNormal(poly, i);
                float s = b2MathUtil.Dot(n, b2MathUtil.Sub(p, poly[i]));
                if (s > 0)
                {
                    return false;
                }

                if (s > separation)
                {
                    separation = s;
                    normal = n;
                }
            }

            return true;
        }

        private static b2Vec2 ClosestPointOnBoundary(b2Vec2[] poly, b2Vec2 p)
        {
            int faces = poly.Length == 2 ? 1 : poly.Length;
            b2Vec2 best = poly[0];
            float bestDistance = float.MaxValue;
            for (int i = 0; i < faces; i++)
            {
                b2Vec2 v1 = poly[i];
                b2Vec2 v2 = poly[(i + 1) % poly.Length];
                b2Vec2 e = b2MathUtil.Sub(v2, v1);
                float lengthSquared = b2MathUtil.Dot(e, e);
                float t = lengthSquared > float.Epsilon ? b2MathUtil.Dot(b2MathUtil.Sub(p, v1), e) / lengthSquared : 0;
                t = Math.Max(0, Math.Min(1, t));
                b2Vec2 q = b2MathUtil.Add(v1, b2MathUtil.Mul(t, e));
                float distance = b2MathUtil.DistanceSquared(p, q);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = q;
                }
            }

            return best;
        }

        /// <summary>
        /// Outward normal of face i (from point i to point i + 1) of a counter-clockwise point set;
        /// a segment has the two faces 0 and 1 with opposite normals.
        /// </summary>
        private static b2Vec2 FaceNormal(b2Vec2[] poly, int i)
        {
            b2Vec2 e = b2MathUtil.Sub(poly[(i + 1) % poly.Length], poly[i]);
            return b2MathUtil.Normalize(new b2Vec2(e.y, -e.x));
        }

        /// <summary>
        /// Largest separation of poly2 from the faces of poly1.
        /// </summary>
        private static float MaxSeparation(b2Vec2[] poly1, b2Vec2[] poly2, out int face)
        {
            face = 0;
            float best = float.MinValue;
            for (int i = 0; i < poly1.Length; i++)
            {
                b2Vec2 n = FaceNormal(poly1, i);
                float s = float.MaxValue;
                for (int j = 0; j < poly2.Length; j++)
                {
                    s = Math.Min(s, b2MathUtil.Dot(n, b2MathUtil.Sub(poly2[j], poly1[i])));
                }

                if (s > best)
                {
                    best = s;
                    face = i;
                }
            }

            return best;
        }

        private static void ConvexAgainstConvex(b2Manifold manifold, b2Vec2[] a, float rA, b2Vec2[] b, float rB)
        {
            float totalRadius = rA + rB;
            int faceA;
            int faceB;
            float separationA = MaxSeparation(a, b, out faceA);
            if (separationA > totalRadius)
            {
                return;
            }

            float separationB = MaxSeparation(b, a, out faceB);
            if (separationB > totalRadius)
            {
                return;
            }

            // The reference face is the one of least penetration; A is preferred on a near tie so
            // the choice does not flicker.
            bool flip = separationB > separationA + 0.0005f;
            b2Vec2[] reference = flip ? b : a;
            b2Vec2[] incident = flip ? a : b;
            int face = flip ? faceB : faceA;
            float rRef = flip ? rB : rA;
            float rInc = flip ? rA : rB;

            b2Vec2 v1 = reference[face];
            b2Vec2 v2 = reference[(face + 1) % reference.Length];
            b2Vec2 normal = FaceNormal(reference, face);

            // Incident edge: the face of the other shape most opposed to the reference normal.
            int incidentFace = 0;
            float minDot = float.MaxValue;
            for (int i = 0; i < incident.Length; i++)
            {
                float dot = b2MathUtil.Dot(normal, FaceNormal(incident, i));
                if (dot < minDot)
                {
                    minDot = dot;
                    incidentFace = i;
                }
            }

            b2Vec2 q1 = incident[incidentFace];
            b2Vec2 q2 = incident[(incidentFace + 1) % incident.Length];

            // Clip the incident edge to the side planes of the reference face.
            b2Vec2 tangent = b2MathUtil.Normalize(b2MathUtil.Sub(v2, v1));
            float faceLength = b2MathUtil.Dot(tangent, b2MathUtil.Sub(v2, v1));
            if (!ClipSegment(ref q1, ref q2, tangent, v1, 0, faceLength))
            {
                return;
            }

            int count = 0;
            foreach (b2Vec2 q in new[] { q1, q2 })
            {
                float separation = b2MathUtil.Dot(normal, b2MathUtil.Sub(q, v1));
                if (separation <= totalRadius && count < 2)
                {
                    b2Vec2 surfaceRef = b2MathUtil.Sub(q, b2MathUtil.Mul(separation - rRef, normal));
                    b2Vec2 surfaceInc = b2MathUtil.Sub(q, b2MathUtil.Mul(rInc, normal));
                    manifold.worldPoints[count++] = b2MathUtil.Mul(0.5f, b2MathUtil.Add(surfaceRef, surfaceInc));
                }
            }

            manifold.pointCount = count;
            manifold.worldNormal = flip ? b2MathUtil.Mul(-1, normal) : normal;
        }

        /// <summary>
        /// Keeps the part of segment p1-p2 whose projection on the tangent from origin lies in
        /// [min, max]; false when nothing is left.
        /// </summary>
        private static bool ClipSegment(ref b2Vec2 p1, ref b2Vec2 p2, b2Vec2 tangent, b2Vec2 origin, float min, float max)
        {
            float u1 = b2MathUtil.Dot(tangent, b2MathUtil.Sub(p1, origin));
            float u2 = b2MathUtil.Dot(tangent, b2MathUtil.Sub(p2, origin));
            if ((u1 < min && u2 < min) || (u1 > max && u2 > max))
            {
                return false;
            }

            b2Vec2 a = p1;
            b2Vec2 b = p2;
            if (Math.Abs(u2 - u1) > float.Epsilon)
            {
                p1 = Lerp(a, b, (Math.Max(min, Math.Min(max, u1)) - u1) / (u2 - u1));
                p2 = Lerp(a, b, (Math.Max(min, Math.Min(max, u2)) - u1) / (u2 - u1));
            }

            return true;
        }

        private static b2Vec2 Lerp(b2Vec2 a, b2Vec2 b, float t)
        {
            return b2MathUtil.Add(a, b2MathUtil.Mul(t, b2MathUtil.Sub(b, a)));
        }
    }
}
