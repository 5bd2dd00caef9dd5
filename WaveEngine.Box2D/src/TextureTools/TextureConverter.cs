using System.Collections.Generic;
using WaveEngine.Box2D.Utils;
using WaveEngine.Common.Math;

namespace WaveEngine.Box2D.TextureTools
{
    /// <summary>
    /// Finds polygon outlines in texture data.
    /// </summary>
    public static class TextureConverter
    {
        /// <summary>
        /// Detects the outline of the largest solid shape in the data. A pixel is solid when its
        /// alpha (top) byte is not zero; data holds rows of width pixels, top row first.
        /// </summary>
        /// <remarks>
        /// Outline vertices are in pixel units, pixel (x, y) being the point (x, y). The outline
        /// runs through the midpoints between solid pixels and their empty neighbours (marching
        /// squares), so pixels that touch only at a corner belong to different shapes, and
        /// vertices in a straight run are dropped. An outline winds so that the shape lies on its
        /// left (positive signed area). With no solid pixel the result is empty.
        /// </remarks>
        /// <param name="data">The pixels.</param>
        /// <param name="width">The number of pixels in a row.</param>
        /// <param name="holeDetection">Whether to return the outlines of the empty regions inside the shape in Holes.</param>
        /// <returns>The outline, with its holes when asked for.</returns>
        public static DetectedVertices DetectVertices(uint[] data, int width, bool holeDetection)
        {
            var result = new DetectedVertices();
            int height = width > 0 ? data.Length / width : 0;
            if (height == 0)
            {
                return result;
            }

            // Boundary segments between edge midpoints, in doubled coordinates so that every
            // point is whole. Each segment leaves the solid pixels on its left.
            var next = new Dictionary<long, long>();
            var solid = new bool[4];
            for (int cy = -1; cy < height; cy++)
            {
                for (int cx = -1; cx < width; cx++)
                {
                    // Cell corners in turn: top left, top right, bottom right, bottom left. Edge e
                    // joins corner e to corner e + 1.
                    solid[0] = IsSolid(data, width, height, cx, cy);
                    solid[1] = IsSolid(data, width, height, cx + 1, cy);
                    solid[2] = IsSolid(data, width, height, cx + 1, cy + 1);
                    solid[3] = IsSolid(data, width, height, cx, cy + 1);
                    AddCellSegments(next, solid, cx, cy);
                }
            }

            List<Vertices> outlines = TraceLoops(next);
            Vertices outer = null;
            float outerArea = 0;
            foreach (Vertices outline in outlines)
            {
                float area = outline.SignedArea();
                if (area > outerArea)
                {
                    outerArea = area;
                    outer = outline;
                }
            }

            if (outer == null)
            {
                return result;
            }

            result.AddRange(outer);
            if (holeDetection)
            {
                result.Holes = new List<Vertices>();
                foreach (Vertices outline in outlines)
                {
                    if (outline.SignedArea() < 0 && Contains(outer, outline[0]))
                    {
                        result.Holes.Add(outline);
                    }
                }
            }

            return result;
        }

        private static bool IsSolid(uint[] data, int width, int height, int x, int y)
        {
            return x >= 0 && y >= 0 && x < width && y < height && (data[(y * width) + x] >> 24) != 0;
        }

        /// <summary>
        /// Adds the boundary segments of one cell. An edge crosses the boundary when its corners
        /// differ; two crossing edges make one segment, and four (two solid corners facing each
        /// other) make one segment around each solid corner.
        /// </summary>
        private static void AddCellSegments(Dictionary<long, long> next, bool[] solid, int cx, int cy)
        {
            int crossings = 0;
            int firstEdge = -1;
            int secondEdge = -1;
            int solidCorner = -1;
            for (int e = 0; e < 4; e++)
            {
                if (solid[e] != solid[(e + 1) % 4])
                {
                    crossings++;
                    if (firstEdge < 0)
                    {
                        firstEdge = e;
                    }
                    else
                    {
                        secondEdge = e;
                    }
                }

                if (solid[e])
                {
                    solidCorner = e;
                }
            }

            if (crossings == 2)
            {
                AddSegment(next, cx, cy, firstEdge, secondEdge, solidCorner);
            }
            else if (crossings == 4)
            {
                for (int corner = 0; corner < 4; corner++)
                {
                    if (solid[corner])
                    {
                        AddSegment(next, cx, cy, (corner + 3) % 4, corner, corner);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the segment between the midpoints of two cell edges, directed so that the given
        /// solid corner lies on its left.
        /// </summary>
        private static void AddSegment(Dictionary<long, long> next, int cx, int cy, int edgeA, int edgeB, int solidCorner)
        {
            int ax;
            int ay;
            int bx;
            int by;
            EdgeMidpoint(cx, cy, edgeA, out ax, out ay);
            EdgeMidpoint(cx, cy, edgeB, out bx, out by);
            int sx = (2 * cx) + (solidCorner == 1 || solidCorner == 2 ? 2 : 0);
            int sy = (2 * cy) + (solidCorner >= 2 ? 2 : 0);
            long cross = ((long)(bx - ax) * (sy - ay)) - ((long)(by - ay) * (sx - ax));
            if (cross > 0)
            {
                next[Key(ax, ay)] = Key(bx, by);
            }
            else
            {
                next[Key(bx, by)] = Key(ax, ay);
            }
        }

        /// <summary>
        /// Midpoint of a cell edge in doubled coordinates: top, right, bottom, left.
        /// </summary>
        private static void EdgeMidpoint(int cx, int cy, int edge, out int x, out int y)
        {
            switch (edge)
            {
                case 0:
                    x = (2 * cx) + 1;
                    y = 2 * cy;
                    break;
                case 1:
                    x = (2 * cx) + 2;
                    y = (2 * cy) + 1;
                    break;
                case 2:
                    x = (2 * cx) + 1;
                    y = (2 * cy) + 2;
                    break;
                default:
                    x = 2 * cx;
                    y = (2 * cy) + 1;
                    break;
            }
        }

        /// <summary>
        /// Follows the segments into closed outlines, in pixel units, without the vertices inside
        /// straight runs.
        /// </summary>
        private static List<Vertices> TraceLoops(Dictionary<long, long> next)
        {
            var outlines = new List<Vertices>();
            var visited = new HashSet<long>();
            foreach (long start in next.Keys)
            {
                if (visited.Contains(start))
                {
                    continue;
                }

                var points = new List<long>();
                long current = start;
                while (visited.Add(current))
                {
                    points.Add(current);
                    if (!next.TryGetValue(current, out current))
                    {
                        break;
                    }
                }

                var outline = new Vertices();
                for (int i = 0; i < points.Count; i++)
                {
                    long previous = points[(i + points.Count - 1) % points.Count];
                    long following = points[(i + 1) % points.Count];
                    int px = X(previous);
                    int py = Y(previous);
                    int x = X(points[i]);
                    int y = Y(points[i]);
                    int fx = X(following);
                    int fy = Y(following);
                    if (((long)(x - px) * (fy - y)) - ((long)(y - py) * (fx - x)) != 0)
                    {
                        outline.Add(new Vector2(x / 2f, y / 2f));
                    }
                }

                if (outline.Count >= 3)
                {
                    outlines.Add(outline);
                }
            }

            return outlines;
        }

        /// <summary>
        /// Even-odd test of a point against an outline.
        /// </summary>
        private static bool Contains(Vertices outline, Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = outline.Count - 1; i < outline.Count; j = i++)
            {
                Vector2 a = outline[i];
                Vector2 b = outline[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < ((b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y)) + a.X)
                {
                    inside = !inside;
                }
            }

            return inside;
        }

        private static long Key(int x, int y) => ((long)x << 32) | (uint)y;

        private static int X(long key) => (int)(key >> 32);

        private static int Y(long key) => (int)(uint)key;
    }
}
