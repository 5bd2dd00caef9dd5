using System;
using System.Collections.Generic;
using WaveEngine.Box2D.Utils;
using WaveEngine.Common.Math;

namespace WaveEngine.Box2D.Decomposition
{
    /// <summary>
    /// Splits a simple polygon into convex pieces with Mark Bayazit's algorithm. Each reflex vertex
    /// is removed by one cut into the region that the extensions of its two edges enclose: to the
    /// best vertex it can see there, or, when that region holds no vertex, to a new point midway
    /// between the extensions' nearest hits. Pieces with more vertices than a Box2D polygon may have
    /// are cut further.
    /// </summary>
    public static class BayazitDecomposer
    {
        /// <summary>
        /// Most vertices a Box2D polygon may have.
        /// </summary>
        private const int MaxPolygonVertices = 8;

        /// <summary>
        /// Deepest recursion; a piece still concave there is kept as it is.
        /// </summary>
        private const int MaxDepth = 256;

        /// <summary>
        /// Decomposes a simple polygon, given in either winding, into convex counter-clockwise
        /// pieces of at most eight vertices. Repeated and collinear vertices are dropped first; an
        /// outline left with fewer than three vertices is returned as the only piece, so callers
        /// can tell it is no polygon.
        /// </summary>
        /// <param name="vertices">The polygon outline.</param>
        /// <returns>The convex pieces.</returns>
        public static List<Vertices> ConvexPartition(Vertices vertices)
        {
            var result = new List<Vertices>();
            Vertices polygon = Prepare(vertices);
            if (polygon.Count < 3)
            {
                result.Add(polygon);
                return result;
            }

            Decompose(polygon, result, 0);
            return result;
        }

        private static void Decompose(Vertices polygon, List<Vertices> result, int depth)
        {
            int count = polygon.Count;
            if (depth < MaxDepth)
            {
                for (int i = 0; i < count; i++)
                {
                    if (!IsReflex(polygon, i))
                    {
                        continue;
                    }

                    Vertices first;
                    Vertices second;
                    if (Split(polygon, i, out first, out second))
                    {
                        first = Prepare(first);
                        second = Prepare(second);
                        if (first.Count >= 3 && second.Count >= 3)
                        {
                            Decompose(first, result, depth + 1);
                            Decompose(second, result, depth + 1);
                            return;
                        }
                    }
                }
            }

            AddConvex(polygon, result);
        }

        /// <summary>
        /// Cuts the polygon at reflex vertex i into two polygons.
        /// </summary>
        private static bool Split(Vertices polygon, int i, out Vertices first, out Vertices second)
        {
            first = second = null;
            int count = polygon.Count;
            Vector2 p = At(polygon, i);

            // The extension of the incoming edge (lower) and of the outgoing edge reversed (upper).
            Vector2 lowerDirection = p - At(polygon, i - 1);
            Vector2 upperDirection = p - At(polygon, i + 1);
            float lowerDistance = float.MaxValue;
            float upperDistance = float.MaxValue;
            int lowerIndex = -1;
            int upperIndex = -1;
            Vector2 lowerHit = p;
            Vector2 upperHit = p;

            for (int j = 0; j < count; j++)
            {
                int edgeStart = Wrap(j - 1, count);
                if (edgeStart != i && j != i)
                {
                    float t;
                    if (RayHitsSegment(p, lowerDirection, At(polygon, edgeStart), At(polygon, j), out t) && t < lowerDistance)
                    {
                        lowerDistance = t;
                        lowerIndex = j;
                        lowerHit = p + (lowerDirection * t);
                    }
                }

                int edgeEnd = Wrap(j + 1, count);
                if (j != i && edgeEnd != i)
                {
                    float t;
                    if (RayHitsSegment(p, upperDirection, At(polygon, j), At(polygon, edgeEnd), out t) && t < upperDistance)
                    {
                        upperDistance = t;
                        upperIndex = j;
                        upperHit = p + (upperDirection * t);
                    }
                }
            }

            if (lowerIndex < 0 || upperIndex < 0)
            {
                return false;
            }

            if (lowerIndex == Wrap(upperIndex + 1, count))
            {
                // Both extensions hit the same edge: no vertex lies between them, so the cut goes
                // to a new point midway between the hits.
                Vector2 steiner = (lowerHit + upperHit) * 0.5f;
                first = Copy(polygon, i, upperIndex);
                first.Add(steiner);
                second = Copy(polygon, lowerIndex, i);
                second.Insert(0, steiner);
                return true;
            }

            // Among the vertices from lowerIndex to upperIndex, cut to the one i sees best: a
            // reflex vertex whose own reflex angle the cut also resolves, then any reflex vertex,
            // then the nearest.
            int best = -1;
            float bestScore = float.MinValue;
            for (int k = 0, j = lowerIndex; k < count; k++, j = Wrap(j + 1, count))
            {
                if (j != i && j != Wrap(i + 1, count) && j != Wrap(i - 1, count) && IsDiagonal(polygon, i, j))
                {
                    Vector2 q = At(polygon, j);
                    float score = 1f / (DistanceSquared(p, q) + 1f);
                    if (IsReflex(polygon, j))
                    {
                        bool resolvesBoth = Area(At(polygon, j - 1), q, p) >= 0 && Area(At(polygon, j + 1), q, p) <= 0;
                        score += resolvesBoth ? 3 : 2;
                    }
                    else
                    {
                        score += 1;
                    }

                    if (score > bestScore)
                    {
                        bestScore = score;
                        best = j;
                    }
                }

                if (j == upperIndex)
                {
                    break;
                }
            }

            if (best < 0)
            {
                return false;
            }

            first = Copy(polygon, i, best);
            second = Copy(polygon, best, i);
            return true;
        }

        /// <summary>
        /// Adds a convex polygon, cut into fans of at most MaxPolygonVertices vertices that share
        /// the first vertex.
        /// </summary>
        private static void AddConvex(Vertices polygon, List<Vertices> result)
        {
            int count = polygon.Count;
            if (count <= MaxPolygonVertices)
            {
                result.Add(polygon);
                return;
            }

            int k = 1;
            while (count - k > MaxPolygonVertices - 1)
            {
                var piece = new Vertices { polygon[0] };
                for (int j = k; j < k + MaxPolygonVertices - 1; j++)
                {
                    piece.Add(polygon[j]);
                }

                result.Add(piece);
                k += MaxPolygonVertices - 2;
            }

            var last = new Vertices { polygon[0] };
            for (int j = k; j < count; j++)
            {
                last.Add(polygon[j]);
            }

            result.Add(last);
        }

        /// <summary>
        /// A copy without repeated or collinear vertices, wound counter-clockwise.
        /// </summary>
        private static Vertices Prepare(Vertices vertices)
        {
            var polygon = new Vertices(vertices);
            bool changed = true;
            while (changed && polygon.Count >= 3)
            {
                changed = false;
                for (int i = 0; i < polygon.Count && polygon.Count >= 3; i++)
                {
                    Vector2 previous = At(polygon, i - 1);
                    Vector2 current = polygon[i];
                    Vector2 next = At(polygon, i + 1);
                    float edges = (float)Math.Sqrt(DistanceSquared(previous, current) * DistanceSquared(current, next));
                    if (DistanceSquared(previous, current) <= 1e-12f || Math.Abs(Area(previous, current, next)) <= 1e-6f * edges)
                    {
                        polygon.RemoveAt(i);
                        changed = true;
                        i--;
                    }
                }
            }

            if (polygon.Count == 2 && DistanceSquared(polygon[0], polygon[1]) <= 1e-12f)
            {
                polygon.RemoveAt(1);
            }

            if (polygon.SignedArea() < 0)
            {
                polygon.Reverse();
            }

            return polygon;
        }

        /// <summary>
        /// The vertices from index start to index end, both included, going forward.
        /// </summary>
        private static Vertices Copy(Vertices polygon, int start, int end)
        {
            var copy = new Vertices();
            int count = polygon.Count;
            for (int j = Wrap(start, count); ; j = Wrap(j + 1, count))
            {
                copy.Add(polygon[j]);
                if (j == Wrap(end, count))
                {
                    break;
                }
            }

            return copy;
        }

        /// <summary>
        /// A vertex is reflex when the outline turns right there (interior angle above 180
        /// degrees).
        /// </summary>
        private static bool IsReflex(Vertices polygon, int i)
        {
            return Area(At(polygon, i - 1), At(polygon, i), At(polygon, i + 1)) < 0;
        }

        /// <summary>
        /// Whether the segment between vertices i and j runs inside the polygon.
        /// </summary>
        private static bool IsDiagonal(Vertices polygon, int i, int j)
        {
            if (!InCone(polygon, i, At(polygon, j)) || !InCone(polygon, j, At(polygon, i)))
            {
                return false;
            }

            Vector2 a = At(polygon, i);
            Vector2 b = At(polygon, j);
            int count = polygon.Count;
            for (int k = 0; k < count; k++)
            {
                int k1 = Wrap(k + 1, count);
                if (k == i || k == j || k1 == i || k1 == j)
                {
                    continue;
                }

                if (SegmentsTouch(a, b, polygon[k], polygon[k1]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Whether point b lies strictly inside the interior angle at vertex i.
        /// </summary>
        private static bool InCone(Vertices polygon, int i, Vector2 b)
        {
            Vector2 a = At(polygon, i);
            Vector2 previous = At(polygon, i - 1);
            Vector2 next = At(polygon, i + 1);
            if (Area(a, next, previous) >= 0)
            {
                return Area(a, b, previous) > 0 && Area(b, a, next) > 0;
            }

            return !(Area(a, b, next) >= 0 && Area(b, a, previous) >= 0);
        }

        /// <summary>
        /// Whether a ray from origin along direction meets the segment s0-s1 at a positive distance;
        /// t is that distance in direction lengths.
        /// </summary>
        private static bool RayHitsSegment(Vector2 origin, Vector2 direction, Vector2 s0, Vector2 s1, out float t)
        {
            t = 0;
            Vector2 edge = s1 - s0;
            float denominator = Cross(direction, edge);
            if (Math.Abs(denominator) <= 1e-12f)
            {
                return false;
            }

            Vector2 offset = s0 - origin;
            t = Cross(offset, edge) / denominator;
            float s = Cross(offset, direction) / denominator;
            return t > 1e-6f && s >= 0 && s <= 1;
        }

        /// <summary>
        /// Whether two closed segments share any point.
        /// </summary>
        private static bool SegmentsTouch(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            float d1 = Area(c, d, a);
            float d2 = Area(c, d, b);
            float d3 = Area(a, b, c);
            float d4 = Area(a, b, d);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
            {
                return true;
            }

            return (d1 == 0 && OnSegment(c, d, a)) || (d2 == 0 && OnSegment(c, d, b)) || (d3 == 0 && OnSegment(a, b, c)) || (d4 == 0 && OnSegment(a, b, d));
        }

        private static bool OnSegment(Vector2 s0, Vector2 s1, Vector2 p)
        {
            return Math.Min(s0.X, s1.X) <= p.X && p.X <= Math.Max(s0.X, s1.X) && Math.Min(s0.Y, s1.Y) <= p.Y && p.Y <= Math.Max(s0.Y, s1.Y);
        }

        /// <summary>
        /// Twice the signed area of triangle a, b, c: positive when the turn a-b-c is to the left.
        /// </summary>
        private static float Area(Vector2 a, Vector2 b, Vector2 c)
        {
            return ((b.X - a.X) * (c.Y - a.Y)) - ((c.X - a.X) * (b.Y - a.Y));
        }

        private static Vector2 At(Vertices polygon, int i) => polygon[Wrap(i, polygon.Count)];

        private static int Wrap(int i, int count) => ((i % count) + count) % count;

        private static float Cross(Vector2 a, Vector2 b) => (a.X * b.Y) - (a.Y * b.X);

        private static float DistanceSquared(Vector2 a, Vector2 b)
        {
            float dx = a.X - b.X;
            float dy = a.Y - b.Y;
            return (dx * dx) + (dy * dy);
        }
    }
}
