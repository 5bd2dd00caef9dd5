using System;
using System.Collections.Generic;
using WaveEngine.Common.Math;

namespace WaveEngine.Box2D.Utils
{
    /// <summary>
    /// Reduces the number of vertices of polygon outlines.
    /// </summary>
    public static class SimplifyTools
    {
        /// <summary>
        /// Simplifies a closed outline with the Douglas-Peucker algorithm: a vertex is kept only
        /// when it lies farther than distanceTolerance from the segment joining the kept vertices
        /// around it. The outline is split at its first vertex and the vertex farthest from it,
        /// which are both kept. Outlines of fewer than three vertices are returned as a copy.
        /// </summary>
        /// <param name="vertices">The closed outline.</param>
        /// <param name="distanceTolerance">The largest distance a dropped vertex may lie from the simplified outline.</param>
        /// <returns>A new, simplified outline.</returns>
        public static Vertices DouglasPeuckerSimplify(Vertices vertices, float distanceTolerance)
        {
            int count = vertices.Count;
            if (count < 3)
            {
                return new Vertices(vertices);
            }

            int farthest = 0;
            float farthestDistance = -1;
            for (int i = 1; i < count; i++)
            {
                float dx = vertices[i].X - vertices[0].X;
                float dy = vertices[i].Y - vertices[0].Y;
                float distance = (dx * dx) + (dy * dy);
                if (distance > farthestDistance)
                {
                    farthestDistance = distance;
                    farthest = i;
                }
            }

            var keep = new bool[count];
            keep[0] = true;
            keep[farthest] = true;

            // Each range runs from a kept vertex to the next kept one; index count stands for
            // vertex 0 again, closing the outline.
            var ranges = new Stack<KeyValuePair<int, int>>();
            ranges.Push(new KeyValuePair<int, int>(0, farthest));
            ranges.Push(new KeyValuePair<int, int>(farthest, count));
            while (ranges.Count > 0)
            {
                KeyValuePair<int, int> range = ranges.Pop();
                Vector2 start = vertices[range.Key];
                Vector2 end = vertices[range.Value % count];
                int worst = -1;
                float worstDistance = distanceTolerance;
                for (int i = range.Key + 1; i < range.Value; i++)
                {
                    float distance = DistanceToSegment(vertices[i], start, end);
                    if (distance > worstDistance)
                    {
                        worstDistance = distance;
                        worst = i;
                    }
                }

                if (worst >= 0)
                {
                    keep[worst] = true;
                    ranges.Push(new KeyValuePair<int, int>(range.Key, worst));
                    ranges.Push(new KeyValuePair<int, int>(worst, range.Value));
                }
            }

            var result = new Vertices();
            for (int i = 0; i < count; i++)
            {
                if (keep[i])
                {
                    result.Add(vertices[i]);
                }
            }

            return result;
        }

        private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            float abX = b.X - a.X;
            float abY = b.Y - a.Y;
            float lengthSquared = (abX * abX) + (abY * abY);
            float t = lengthSquared > 0 ? (((p.X - a.X) * abX) + ((p.Y - a.Y) * abY)) / lengthSquared : 0;
            t = Math.Max(0, Math.Min(1, t));
            float dx = p.X - (a.X + (t * abX));
            float dy = p.Y - (a.Y + (t * abY));
            return (float)Math.Sqrt((dx * dx) + (dy * dy));
        }
    }
}
