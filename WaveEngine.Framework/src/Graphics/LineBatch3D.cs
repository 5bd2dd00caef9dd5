/*
 * Collects debug lines and wireframe shapes in world space and draws them as a single line-list
 * mesh. Every shape method breaks its figure into segments and passes each one to DrawLine.
 * DrawLine writes into a list that persists across frames and flags a vertex rebuild only when a
 * slot changes or the list grows. Render then refreshes the vertex buffer if flagged, sets the
 * view-projection on the material, draws up to MaxPrimitivePerDraw lines through the render
 * manager and resets the count for the next frame. Buffers are created on the first DrawLine, and
 * the sphere and semicircle point sets are static caches shared by all instances.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Graphics.VertexFormats;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// LineBatch class.
    /// </summary>
    public sealed class LineBatch3D : IDisposable
    {
        #region Static

        /// <summary>
        /// The identity matrix.
        /// </summary>
        private static Matrix identityMatrix;

        /// <summary>
        /// Number of segments per circle of the sphere. The sphere is created
        /// using a line list of three circles.
        /// </summary>
        private const int SphereResolution = 25; // It gives us 50 vertexes per circle.

        /// <summary>
        /// Number of independent lines that it takes to draw the sphere.
        /// </summary>
        private const int SphereLineCount = 3 * SphereResolution;

        /// <summary>
        /// Constant for 2*PI.
        /// </summary>
        private const float TwoPI = (float)Math.PI * 2;

        /// <summary>
        /// Limit the primitive per draw, because if the value is big many times
        /// the GPU doesn't draw the entire primitives.
        /// </summary>
        private const int MaxPrimitivePerDraw = 0xffff;

        /// <summary>
        /// The units spheres.
        /// </summary>
        private static Vector3[] unitSphere;

        /// <summary>
        /// The units semicircle.
        /// </summary>
        private static Vector3[] unitSemicircle;

        /// <summary>
        /// Number of points to create the semicircle
        /// </summary>
        private static int semiCirclePoints;

        /// <summary>
        /// Radius used to build the cached semicircle points.
        /// </summary>
        private static float semicircleRadius;

        /// <summary>
        /// Length used to build the cached semicircle points.
        /// </summary>
        private static float semicircleLength;

        #endregion

        #region Fields

        /// <summary>
        /// Device used to bind, destroy and recreate the vertex and index buffers; the layer
        /// constructor takes it from the layer's render manager, the other constructor receives it
        /// directly.
        /// </summary>
        private GraphicsDevice graphicsDevice;

        /// <summary>
        /// The line queue storage.
        /// </summary>
        internal int NumOfLines;

        /// <summary>
        /// The lines.
        /// </summary>
        private List<Line> lines;

        /// <summary>
        /// The flag to create the vertex buffer.
        /// </summary>
        private bool buildVertexBuffer;

        /// <summary>
        /// The vertex buffer data;
        /// </summary>
        private VertexPositionColor[] vertexBufferData;

        /// <summary>
        /// The indexBuffer.
        /// </summary>
        private IndexBuffer indexBuffer;

        /// <summary>
        /// The lineBatch.
        /// </summary>
        private Mesh lineBatchMesh;

        /// <summary>
        /// The effect.
        /// </summary>
        private LineBatchMaterial effect;

        /// <summary>
        /// The flag isInitialize.
        /// </summary>
        private bool isInitialize;

        /// <summary>
        /// Null when the batch is built from a GraphicsDevice; Render() then finds no camera and
        /// Render(Matrix) skips DrawMesh, so such a batch queues lines but never submits them.
        /// </summary>
        private RenderManager renderManager;

        /// <summary>
        /// Layer whose mask DrawLine checks before queueing; when it is null, as with the
        /// GraphicsDevice constructor, every line is queued.
        /// </summary>
        private RenderLayer layer;

        /// <summary>
        /// Copied into the material's LayerId on each Render(Matrix); stays 0 when no layer was
        /// given.
        /// </summary>
        private int layerId;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="LineBatch3D" /> class.
        /// </summary>
        static LineBatch3D()
        {
            // Matrix.Identity is a property and cannot be passed by ref, so a copy is kept in this
            // static field for the DrawMesh call in Render(Matrix).
            identityMatrix = Matrix.Identity;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineBatch3D"/> class.
        /// </summary>
        /// <param name="layer">RenderLayer instance.</param>
        public LineBatch3D(RenderLayer layer) : this()
        {
            // The private constructor runs first; the render manager and graphics device are then
            // read through the layer, so the layer and its RenderManager must be non-null here.
            this.layer = layer;
            this.layerId = layer.Id;
            this.renderManager = this.layer.RenderManager;
            this.graphicsDevice = this.renderManager.GraphicsDevice;
        }

        /// <summary>
        /// A batch with no layer or render manager: DrawLine skips the layer mask test and layerId
        /// stays 0.
        /// </summary>
        public LineBatch3D(GraphicsDevice graphicsDevice) : this()
        {
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// The list capacity of lines.
        /// </summary>
        private int maxNumOfLines = 64;


        /// <summary>
        /// The Radio default of DrawSemicircle
        /// </summary>
        private float defaultSemicircleRadious = 0.5f;

        /// <summary>
        /// Common constructor
        /// </summary>
        private LineBatch3D()
        {
            // The list, buffers and material are not created here; DrawLine calls Initialize on
            // first use, and Dispose does nothing until then.
            this.buildVertexBuffer = false;
            this.isInitialize = false;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Drops the queued lines by resetting the count only; the lines list keeps its contents,
        /// so later DrawLine calls are still compared against them slot by slot and unchanged lines
        /// need no vertex rebuild.
        /// </summary>
        public void Flush()
        {
            this.NumOfLines = 0;
        }

        public void DrawLine(Vector3 start, Vector3 end, Color color)
        {
            // Copies the by-value arguments into parameters that can be passed by ref to the
            // overload below.
            this.DrawLine(ref start, ref end, ref color);
        }

        public void DrawLine(ref Vector3 startPoint, ref Vector3 endPoint, ref Color color)
        {
            Line lineTMP = new Line(startPoint, endPoint, color);
            this.DrawLine(ref lineTMP);
        }

        /// <summary>
        /// Every shape method ends here. The line is stored at slot NumOfLines of a list reused
        /// across frames, so a frame that queues the same lines in the same order as the last one
        /// leaves buildVertexBuffer false and the vertex buffer is not rewritten.
        /// </summary>
        public void DrawLine(ref Line line)
        {
            // A line rejected by the layer mask check is dropped before any allocation or count
            // change.
            if (this.layer != null && !this.layer.CheckLayerMask())
            {
                return;
            }

            // The first accepted line creates the list, vertex array, mesh, material and index
            // buffer.
            if (!this.isInitialize)
            {
                this.Initialize();
            }

            // Example: last frame queued 3 lines, so lines.Count is 3. This frame's first line
            // goes to slot 0 and marks a rebuild only if it differs from the stored one, while a
            // fourth line is appended and always marks one. Queueing fewer lines than before marks
            // nothing; Render draws just the first NumOfLines because NumVertices is set from the
            // count.
            if (this.lines.Count > this.NumOfLines)
            {
                if (this.lines[this.NumOfLines] != line)
                {
                    this.lines[this.NumOfLines] = line;
                    this.buildVertexBuffer = true;
                }
            }
            else
            {
                this.lines.Add(line);
                this.buildVertexBuffer = true;
            }

            // NumOfLines never exceeds lines.Count, since each increment follows either an
            // overwrite of an existing slot or an append.
            this.NumOfLines++;
        }

        public void DrawRay(Vector3 position, Vector3 direction, Color color)
        {
            this.DrawRay(ref position, ref direction, ref color);
        }

        public void DrawRay(ref Vector3 position, ref Vector3 direction, ref Color color)
        {
            // The end point is position + direction, so the drawn length equals the length of
            // direction; it is not normalized.
            Line lineTMP = new Line(position, position + direction, color);
            this.DrawLine(ref lineTMP);
        }

        public void DrawRay(ref Ray ray, ref Color color)
        {
            // Same rule as above: the segment runs from ray.Position to ray.Position +
            // ray.Direction, so its length is that of Direction.
            Line lineTMP = new Line(ray.Position, ray.Position + ray.Direction, color);
            this.DrawLine(ref lineTMP);
        }

        public void DrawTriangle(Vector3 a, Vector3 b, Vector3 c, Color color)
        {
            this.DrawTriangle(
                ref a,
                ref b,
                ref c,
                ref color);
        }

        /// <summary>
        /// Three edges a→b, b→c and c→a close the triangle.
        /// </summary>
        public void DrawTriangle(ref Vector3 a, ref Vector3 b, ref Vector3 c, ref Color color)
        {
            this.DrawLine(
                ref a,
                ref b,
                ref color);
            this.DrawLine(
                ref b,
                ref c,
                ref color);
            this.DrawLine(
                ref c,
                ref a,
                ref color);
        }

        public void DrawTriangle(Vector3 a, Vector3 b, Vector3 c, Matrix transform, Color color)
        {
            this.DrawTriangle(
                ref a,
                ref b,
                ref c,
                ref transform,
                ref color);
        }

        /// <summary>
        /// The corners are transformed before any line is queued, so the stored endpoints are
        /// already in transformed space.
        /// </summary>
        public void DrawTriangle(ref Vector3 a, ref Vector3 b, ref Vector3 c, ref Matrix transform, ref Color color)
        {
            Vector3 va;
            Vector3 vb;
            Vector3 vc;
            Vector3.Transform(ref a, ref transform, out va);
            Vector3.Transform(ref b, ref transform, out vb);
            Vector3.Transform(ref c, ref transform, out vc);

            this.DrawLine(
                ref va,
                ref vb,
                ref color);
            this.DrawLine(
                ref vb,
                ref vc,
                ref color);
            this.DrawLine(
                ref vc,
                ref va,
                ref color);
        }

        public void DrawBox(Vector3 min, Vector3 max, Color color)
        {
            this.DrawBox(
                ref min,
                ref max,
                ref color);
        }

        /// <summary>
        /// Queues four lines only: a quadrilateral from min to (max.X, min.Y, max.Z) to max to
        /// (min.X, max.Y, min.Z) and back to min. DrawCube and DrawBoundingBox draw all twelve
        /// edges of a box.
        /// </summary>
        public void DrawBox(ref Vector3 min, ref Vector3 max, ref Color color)
        {
            Vector3 p2 = new Vector3(min.X, max.Y, min.Z);
            Vector3 p4 = new Vector3(max.X, min.Y, max.Z);

            this.DrawLine(
                ref min,
                ref p4,
                ref color);
            this.DrawLine(
                ref p4,
                ref max,
                ref color);
            this.DrawLine(
                ref max,
                ref p2,
                ref color);
            this.DrawLine(
                ref p2,
                ref min,
                ref color);
        }

        public void DrawBox(Vector3 min, Vector3 max, Matrix transform, Color color)
        {
            this.DrawBox(
                ref min,
                ref max,
                ref transform,
                ref color);
        }

        /// <summary>
        /// Same four-corner quadrilateral as the untransformed DrawBox, with each corner put
        /// through transform first; p1 and p2 here correspond to p2 and p4 there.
        /// </summary>
        public void DrawBox(ref Vector3 min, ref Vector3 max, ref Matrix transform, ref Color color)
        {
            Vector3 p1 = new Vector3(min.X, max.Y, min.Z);
            Vector3 p2 = new Vector3(max.X, min.Y, max.Z);

            // Transform
            Vector3 v1;
            Vector3 v2;
            Vector3 v3;
            Vector3 v4;
            Vector3.Transform(ref min, ref transform, out v1);
            Vector3.Transform(ref p2, ref transform, out v2);
            Vector3.Transform(ref max, ref transform, out v3);
            Vector3.Transform(ref p1, ref transform, out v4);

            this.DrawLine(
                ref v1,
                ref v2,
                ref color);
            this.DrawLine(
                ref v2,
                ref v3,
                ref color);
            this.DrawLine(
                ref v3,
                ref v4,
                ref color);
            this.DrawLine(
                ref v4,
                ref v1,
                ref color);
        }

        public void DrawCircle(Vector3 center, float radius, Color color)
        {
            this.DrawCircle(ref center, radius, ref color);
        }

        /// <summary>
        /// Uses only the first 50 entries of the unit sphere, which lie in the XY plane (z = 0),
        /// scaled by radius and offset by center. The circle therefore always lies parallel to the
        /// XY plane.
        /// </summary>
        public void DrawCircle(ref Vector3 center, float radius, ref Color color)
        {
            // If we don't have sphere data to draw the circle, we create it.
            if (unitSphere == null)
            {
                // The sphere points are static, so they are built on the first call from any
                // instance and then shared.
                InitializeSphere();
            }

            Vector3 vertex1;
            Vector3 vertex2;

            // nr is 50; i runs 1, 3, …, 49, pairing entries (0,1), (2,3) … (48,49), so 25 segments
            // are queued.
            int nr = SphereResolution * 2;
            for (int i = 1; i < nr; i += 2)
            {
                vertex1 = (unitSphere[i - 1] * radius) + center;
                vertex2 = (unitSphere[i] * radius) + center;
                this.DrawLine(
                    ref vertex1,
                    ref vertex2,
                    ref color);
            }
        }

        public void DrawCircle(Vector3 center, float radius, Matrix transform, Color color)
        {
            this.DrawCircle(
                ref center,
                radius,
                ref transform,
                ref color);
        }

        /// <summary>
        /// Points are scaled and offset first and then put through transform, so center and radius
        /// are given in the space before transform.
        /// </summary>
        public void DrawCircle(ref Vector3 center, float radius, ref Matrix transform, ref Color color)
        {
            // If we don't have sphere data to draw the circle, we create it.
            if (unitSphere == null)
            {
                InitializeSphere();
            }

            Vector3 vertex1;
            Vector3 vertex2;

            int nr = SphereResolution * 2;
            Vector3 tvertex1;
            Vector3 tvertex2;
            for (int i = 1; i < nr; i += 2)
            {
                vertex1 = (unitSphere[i - 1] * radius) + center;
                vertex2 = (unitSphere[i] * radius) + center;

                // Transform
                Vector3.Transform(ref vertex1, ref transform, out tvertex1);
                Vector3.Transform(ref vertex2, ref transform, out tvertex2);

                this.DrawLine(
                    ref tvertex1,
                    ref tvertex2,
                    ref color);
            }
        }

        public void DrawSemicircle(Vector3 translateVector, float xAngle, float yAngle, Matrix transform, Color color)
        {
            this.DrawSemicircle(
                ref translateVector,
                xAngle,
                yAngle,
                ref transform,
                ref color);
        }

        /// <summary>
        /// The default 0.5 is passed as both radius and length, so the curve is a half circle of
        /// radius 0.5.
        /// </summary>
        public void DrawSemicircle(ref Vector3 translateVector, float xAngle, float yAngle, ref Matrix transform, ref Color color)
        {
            this.DrawParabole(ref translateVector, xAngle, yAngle, ref transform, ref color, ref this.defaultSemicircleRadious, ref this.defaultSemicircleRadious);
        }

        /// <summary>
        /// Draws half of an ellipse with semi-axis radius along X and lenght along Y, taken from a
        /// static point cache. The curve is rotated, translated and transformed before its segments
        /// are queued.
        /// </summary>
        public void DrawParabole(ref Vector3 translateVector, float xAngle, float yAngle, ref Matrix transform, ref Color color, ref float radius, ref float lenght)
        {
            // If we don't have sphere data to draw the semicircle, we create it.
            if (unitSemicircle == null || semicircleRadius != radius || semicircleLength != lenght)
            {
                // The semicircle points are rebuilt whenever the radius or length differs from
                // the ones used to build the cached points.
                InitializeSemicircle(ref radius, ref lenght);
                // Storing the parameters lets later calls with the same radius and length reuse
                // the points. The cache is static, so calls that alternate between values rebuild
                // it each time.
                semicircleRadius = radius;
                semicircleLength = lenght;
            }

            Matrix semicircleMatrix = Matrix.Identity;
            Matrix transformMatrix = Matrix.Identity;

            // yAngle is the yaw (about Y) and xAngle the pitch (about X); roll is 0.
            Matrix.CreateFromYawPitchRoll(yAngle, xAngle, 0, out transformMatrix);
            Matrix.CreateTranslation(ref translateVector, out semicircleMatrix);
            // Combined as rotation × translation × transform: each point is rotated about the
            // origin, then moved by translateVector, then put through transform.
            Matrix.Multiply(ref transformMatrix, ref semicircleMatrix, out transformMatrix);
            Matrix.Multiply(ref transformMatrix, ref transform, out transformMatrix);

            Vector3 vertex1;
            Vector3 vertex2;
            // unitSemicircle holds consecutive start/end pairs, so each step of 2 queues one
            // segment; semiCirclePoints is always even, which keeps i + 1 in range.
            for (int i = 0; i < semiCirclePoints; i += 2)
            {
                Vector3.Transform(ref unitSemicircle[i], ref transformMatrix, out vertex1);
                Vector3.Transform(ref unitSemicircle[i + 1], ref transformMatrix, out vertex2);

                this.DrawLine(ref vertex1, ref vertex2, ref color);
            }
        }

        public void DrawCube(Vector3 min, Vector3 max, Color color)
        {
            this.DrawCube(
                ref min,
                ref max,
                ref color);
        }

        public void DrawCube(ref Vector3 min, ref Vector3 max, ref Color color)
        {
            Vector3 p1 = new Vector3(max.X, min.Y, max.Z);
            Vector3 p2 = new Vector3(max.X, min.Y, max.Z);
            Vector3 p3 = new Vector3(min.X, min.Y, max.Z);
            Vector3 p4 = new Vector3(min.X, min.Y, min.Z);
            Vector3 p5 = new Vector3(max.X, min.Y, max.Z);
            Vector3 p6 = new Vector3(min.X, min.Y, max.Z);
            Vector3 p7 = new Vector3(max.X, min.Y, min.Z);
            Vector3 p8 = new Vector3(min.X, min.Y, min.Z);
            Vector3 p9 = new Vector3(max.X, max.Y, max.Z);
            Vector3 p10 = new Vector3(max.X, max.Y, max.Z);
            Vector3 p11 = new Vector3(min.X, max.Y, max.Z);
            Vector3 p12 = new Vector3(min.X, max.Y, min.Z);
            Vector3 p13 = new Vector3(max.X, min.Y, min.Z);
            Vector3 p14 = new Vector3(min.X, min.Y, max.Z);
            Vector3 p15 = new Vector3(min.X, min.Y, min.Z);
            Vector3 p16 = new Vector3(max.X, min.Y, min.Z);
            Vector3 p17 = new Vector3(max.X, max.Y, max.Z);
            Vector3 p18 = new Vector3(min.X, max.Y, max.Z);
            Vector3 p19 = new Vector3(max.X, max.Y, min.Z);
            Vector3 p20 = new Vector3(min.X, max.Y, min.Z);
            Vector3 p21 = new Vector3(max.X, max.Y, min.Z);
            Vector3 p22 = new Vector3(min.X, max.Y, max.Z);
            Vector3 p23 = new Vector3(min.X, max.Y, min.Z);
            Vector3 p24 = new Vector3(max.X, max.Y, min.Z);

            this.DrawLine(
                ref p1,
                ref p13,
                ref color);
            this.DrawLine(
                ref p2,
                ref p14,
                ref color);
            this.DrawLine(
                ref p3,
                ref p15,
                ref color);
            this.DrawLine(
                ref p4,
                ref p16,
                ref color);
            this.DrawLine(
                ref p5,
                ref p17,
                ref color);
            this.DrawLine(
                ref p6,
                ref p18,
                ref color);
            this.DrawLine(
                ref p7,
                ref p19,
                ref color);
            this.DrawLine(
                ref p8,
                ref p20,
                ref color);
            this.DrawLine(
                ref p9,
                ref p21,
                ref color);
            this.DrawLine(
                ref p10,
                ref p22,
                ref color);
            this.DrawLine(
                ref p11,
                ref p23,
                ref color);
            this.DrawLine(
                ref p12,
                ref p24,
                ref color);
        }

        public void DrawCube(Vector3 min, Vector3 max, Matrix transform, Color color)
        {
            this.DrawCube(
                ref min,
                ref max,
                ref transform,
                ref color);
        }

        /// <summary>
        /// Builds the eight corners once, p1–p4 on the min.Y face and p5–p8 on the max.Y face. Each
        /// is transformed once, and the twelve edges then share the transformed corners.
        /// </summary>
        public void DrawCube(ref Vector3 min, ref Vector3 max, ref Matrix transform, ref Color color)
        {
            Vector3 p1 = new Vector3(max.X, min.Y, max.Z);
            Vector3 p2 = new Vector3(max.X, min.Y, min.Z);
            Vector3 p3 = new Vector3(min.X, min.Y, max.Z);
            Vector3 p4 = new Vector3(min.X, min.Y, min.Z);
            Vector3 p5 = new Vector3(max.X, max.Y, max.Z);
            Vector3 p6 = new Vector3(min.X, max.Y, max.Z);
            Vector3 p7 = new Vector3(max.X, max.Y, min.Z);
            Vector3 p8 = new Vector3(min.X, max.Y, min.Z);

            // Transform
            Vector3 tp1;
            Vector3 tp2;
            Vector3 tp3;
            Vector3 tp4;
            Vector3 tp5;
            Vector3 tp6;
            Vector3 tp7;
            Vector3 tp8;
            Vector3.Transform(ref p1, ref transform, out tp1);
            Vector3.Transform(ref p2, ref transform, out tp2);
            Vector3.Transform(ref p3, ref transform, out tp3);
            Vector3.Transform(ref p4, ref transform, out tp4);
            Vector3.Transform(ref p5, ref transform, out tp5);
            Vector3.Transform(ref p6, ref transform, out tp6);
            Vector3.Transform(ref p7, ref transform, out tp7);
            Vector3.Transform(ref p8, ref transform, out tp8);

            // Edges 1–4 ring the min.Y face, edges 5–8 join each lower corner to the one above it,
            // and edges 9–12 ring the max.Y face.
            this.DrawLine(
                ref tp1,
                ref tp2,
                ref color);
            this.DrawLine(
                ref tp1,
                ref tp3,
                ref color);
            this.DrawLine(
                ref tp3,
                ref tp4,
                ref color);
            this.DrawLine(
                ref tp4,
                ref tp2,
                ref color);
            this.DrawLine(
                ref tp1,
                ref tp5,
                ref color);
            this.DrawLine(
                ref tp3,
                ref tp6,
                ref color);
            this.DrawLine(
                ref tp2,
                ref tp7,
                ref color);
            this.DrawLine(
                ref tp4,
                ref tp8,
                ref color);
            this.DrawLine(
                ref tp5,
                ref tp7,
                ref color);
            this.DrawLine(
                ref tp5,
                ref tp6,
                ref color);
            this.DrawLine(
                ref tp6,
                ref tp8,
                ref color);
            this.DrawLine(
                ref tp8,
                ref tp7,
                ref color);
        }

        public void DrawBoundingBox(BoundingBox boundingBox, Color color)
        {
            this.DrawBoundingBox(ref boundingBox, ref color);
        }

        public void DrawBoundingBox(ref BoundingBox boundingBox, ref Color color)
        {
            // A new eight-element array is allocated on every call and filled by GetCorners.
            Vector3[] corners = new Vector3[8];
            boundingBox.GetCorners(corners);

            // Corners 0–3 and 4–7 are each joined in a closed ring, and corner k is joined to k +
            // 4. This gives the twelve edges only if GetCorners lists each face's corners in ring
            // order with matching corners four apart.
            this.DrawLine(
                ref corners[0],
                ref corners[1],
                ref color);
            this.DrawLine(
                ref corners[1],
                ref corners[2],
                ref color);
            this.DrawLine(
                ref corners[2],
                ref corners[3],
                ref color);
            this.DrawLine(
                ref corners[3],
                ref corners[0],
                ref color);
            this.DrawLine(
                ref corners[4],
                ref corners[5],
                ref color);
            this.DrawLine(
                ref corners[5],
                ref corners[6],
                ref color);
            this.DrawLine(
                ref corners[6],
                ref corners[7],
                ref color);
            this.DrawLine(
                ref corners[7],
                ref corners[4],
                ref color);
            this.DrawLine(
                ref corners[0],
                ref corners[4],
                ref color);
            this.DrawLine(
                ref corners[1],
                ref corners[5],
                ref color);
            this.DrawLine(
                ref corners[2],
                ref corners[6],
                ref color);
            this.DrawLine(
                ref corners[3],
                ref corners[7],
                ref color);
        }

        public void DrawBoundingOrientedBox(BoundingOrientedBox boundingOrientedBox, Color color)
        {
            this.DrawBoundingOrientedBox(ref boundingOrientedBox, ref color);
        }

        public void DrawBoundingOrientedBox(ref BoundingOrientedBox boundingOrientedBox, ref Color color)
        {
            Vector3[] corners = new Vector3[8];
            // The second argument is the start index in the array, so all eight corners land at
            // 0–7.
            boundingOrientedBox.GetCorners(corners, 0);

            // The pattern differs from DrawBoundingBox: rings 0-1-5-4 and 3-2-6-7, joined by 0-3,
            // 1-2, 5-6 and 4-7. This method relies on GetCorners placing the oriented box's
            // corners at those indices.
            this.DrawLine(
                ref corners[0],
                ref corners[1],
                ref color);
            this.DrawLine(
                ref corners[1],
                ref corners[5],
                ref color);
            this.DrawLine(
                ref corners[5],
                ref corners[4],
                ref color);
            this.DrawLine(
                ref corners[4],
                ref corners[0],
                ref color);
            this.DrawLine(
                ref corners[3],
                ref corners[2],
                ref color);
            this.DrawLine(
                ref corners[2],
                ref corners[6],
                ref color);
            this.DrawLine(
                ref corners[6],
                ref corners[7],
                ref color);
            this.DrawLine(
                ref corners[7],
                ref corners[3],
                ref color);
            this.DrawLine(
                ref corners[0],
                ref corners[3],
                ref color);
            this.DrawLine(
                ref corners[1],
                ref corners[2],
                ref color);
            this.DrawLine(
                ref corners[5],
                ref corners[6],
                ref color);
            this.DrawLine(
                ref corners[4],
                ref corners[7],
                ref color);
        }

        public void DrawBoundingSphere(BoundingSphere boundingSphere, Color color)
        {
            this.DrawBoundingSphere(
                ref boundingSphere,
                ref color);
        }

        /// <summary>
        /// Unlike DrawCircle, this walks all 150 entries, so three circles in the XY, XZ and YZ
        /// planes, of Radius around Center, are queued as 75 lines.
        /// </summary>
        public void DrawBoundingSphere(ref BoundingSphere boundingSphere, ref Color color)
        {
            if (unitSphere == null)
            {
                InitializeSphere();
            }

            Vector3 vertex1;
            Vector3 vertex2;

            int numSphereVertices = unitSphere.Length;
            for (int i = 1; i < numSphereVertices; i += 2)
            {
                vertex1 = (unitSphere[i - 1] * boundingSphere.Radius) + boundingSphere.Center;
                vertex2 = (unitSphere[i] * boundingSphere.Radius) + boundingSphere.Center;
                this.DrawLine(
                    ref vertex1,
                    ref vertex2,
                    ref color);
            }
        }

        public void DrawBoundingSphere(BoundingSphere boundingSphere, Matrix transform, Color color)
        {
            this.DrawBoundingSphere(
                ref boundingSphere,
                ref transform,
                ref color);
        }

        /// <summary>
        /// Points are placed on the sphere before transform is applied, so Center and Radius are in
        /// the space before transform; a non-uniform scale in transform turns the circles into
        /// ellipses.
        /// </summary>
        public void DrawBoundingSphere(ref BoundingSphere boundingSphere, ref Matrix transform, ref Color color)
        {
            if (unitSphere == null)
            {
                InitializeSphere();
            }

            Vector3 vertex1;
            Vector3 vertex2;

            int numSphereVertices = unitSphere.Length;
            Vector3 tvertex1;
            Vector3 tvertex2;
            for (int i = 1; i < numSphereVertices; i += 2)
            {
                vertex1 = (unitSphere[i - 1] * boundingSphere.Radius) + boundingSphere.Center;
                vertex2 = (unitSphere[i] * boundingSphere.Radius) + boundingSphere.Center;
                Vector3.Transform(ref vertex1, ref transform, out tvertex1);
                Vector3.Transform(ref vertex2, ref transform, out tvertex2);

                this.DrawLine(
                    ref tvertex1,
                    ref tvertex2,
                    ref color);
            }
        }

        public void DrawBoundingFrustum(BoundingFrustum boundingFrustum, Color color)
        {
            this.DrawBoundingFrustum(
                ref boundingFrustum,
                ref color);
        }

        public void DrawBoundingFrustum(ref BoundingFrustum boundingFrustum, ref Color color)
        {
            // GetCorners returns the array here. The same pattern as DrawBoundingBox follows:
            // rings 0–3 and 4–7, with corner k joined to k + 4.
            Vector3[] corners = boundingFrustum.GetCorners();

            this.DrawLine(
                ref corners[0],
                ref corners[1],
                ref color);
            this.DrawLine(
                ref corners[1],
                ref corners[2],
                ref color);
            this.DrawLine(
                ref corners[2],
                ref corners[3],
                ref color);
            this.DrawLine(
                ref corners[3],
                ref corners[0],
                ref color);
            this.DrawLine(
                ref corners[4],
                ref corners[5],
                ref color);
            this.DrawLine(
                ref corners[5],
                ref corners[6],
                ref color);
            this.DrawLine(
                ref corners[6],
                ref corners[7],
                ref color);
            this.DrawLine(
                ref corners[7],
                ref corners[4],
                ref color);
            this.DrawLine(
                ref corners[0],
                ref corners[4],
                ref color);
            this.DrawLine(
                ref corners[1],
                ref corners[5],
                ref color);
            this.DrawLine(
                ref corners[2],
                ref corners[6],
                ref color);
            this.DrawLine(
                ref corners[3],
                ref corners[7],
                ref color);
        }

        /// <summary>
        /// Marks a point with three axis-aligned lines crossing at position, each 2 × size long;
        /// with size 0, three zero-length lines are queued.
        /// </summary>
        public void DrawPoint(Vector3 position, float size, Color color)
        {
            Vector3 p1 = new Vector3(position.X + size, position.Y, position.Z);
            Vector3 p2 = new Vector3(position.X - size, position.Y, position.Z);
            this.DrawLine(ref p1, ref p2, ref color);
            p1 = new Vector3(position.X, position.Y + size, position.Z);
            p2 = new Vector3(position.X, position.Y - size, position.Z);
            this.DrawLine(ref p1, ref p2, ref color);
            p1 = new Vector3(position.X, position.Y, position.Z + size);
            p2 = new Vector3(position.X, position.Y, position.Z - size);
            this.DrawLine(ref p1, ref p2, ref color);
        }

        /// <summary>
        /// Queues the same three crossing lines as the by-value overload.
        /// </summary>
        public void DrawPoint(ref Vector3 position, float size, ref Color color)
        {
            Vector3 p1 = new Vector3(position.X + size, position.Y, position.Z);
            Vector3 p2 = new Vector3(position.X - size, position.Y, position.Z);
            this.DrawLine(ref p1, ref p2, ref color);
            p1 = new Vector3(position.X, position.Y + size, position.Z);
            p2 = new Vector3(position.X, position.Y - size, position.Z);
            this.DrawLine(ref p1, ref p2, ref color);
            p1 = new Vector3(position.X, position.Y, position.Z + size);
            p2 = new Vector3(position.X, position.Y, position.Z - size);
            this.DrawLine(ref p1, ref p2, ref color);
        }

        public void DrawAxis(Matrix transform, float size)
        {
            this.DrawAxis(ref transform, size);
        }

        /// <summary>
        /// Draws from the transform's translation along Forward in blue, Right in red and Up in
        /// green, each vector scaled by size.
        /// </summary>
        public void DrawAxis(ref Matrix transform, float size)
        {
            Color xAxisColor = Color.Red;
            Color yAxisColor = Color.Green;
            Color zAxisColor = Color.Blue;

            Vector3 position = transform.Translation;
            Vector3 target = position + (transform.Forward * size);
            this.DrawLine(ref position, ref target, ref zAxisColor);
            target = position + (transform.Right * size);
            this.DrawLine(ref position, ref target, ref xAxisColor);
            target = position + (transform.Up * size);
            this.DrawLine(ref position, ref target, ref yAxisColor);
        }

        /// <summary>
        /// Draws with the render manager's current 3D camera, refreshing the vertex buffer first
        /// when a slot changed or was added.
        /// </summary>
        public void Render()
        {
            if (this.NumOfLines > 0)
            {
                if (this.buildVertexBuffer)
                {
                    this.UpdateVertexBuffer();
                }

                // A batch built from a GraphicsDevice has no render manager, so it always returns
                // here. NumOfLines is reset before returning, so the next frame starts at slot 0.
                var camera = renderManager != null ? renderManager.CurrentDrawingCamera3D : null;
                if (camera == null)
                {
                    this.NumOfLines = 0;
                    return;
                }

                // Render(Matrix) submits the mesh and resets NumOfLines.
                this.Render(camera.ViewProjection);
            }
        }

        /// <summary>
        /// Draws the queued lines with a view-projection (LineBatch2D draws through this too).
        /// </summary>
        /// <param name="viewProjection">The view-projection matrix.</param>
        internal void Render(Matrix viewProjection)
        {
            // Entry point when the caller supplies the view-projection; with no queued lines
            // nothing happens.
            if (this.NumOfLines > 0)
            {
                if (this.buildVertexBuffer)
                {
                    this.UpdateVertexBuffer();
                }

                // The vertices are already in world space, so the view-projection alone is used
                // as the full transform. This pairs with the identity world matrix passed to
                // DrawMesh.
                this.effect.Matrices.WorldViewProj = viewProjection;
                this.effect.LayerId = this.layerId;

                // A single draw holds at most 0xffff lines. For example, 70 000 queued lines draw
                // only the first 65 535, and the count reset below means the rest are not carried
                // into the next frame.
                int numPrimitives = Math.Min(this.NumOfLines, MaxPrimitivePerDraw);
                int numVertex = numPrimitives * 2;
                // The mesh keeps its larger buffers, and these counts limit the draw to the first
                // numVertex entries. This also hides stale vertices left from a longer earlier
                // frame.
                this.lineBatchMesh.NumVertices = numVertex;
                this.lineBatchMesh.NumPrimitives = numPrimitives;

                // Without a render manager nothing is drawn, but the count is still reset below.
                if (renderManager != null)
                {
                    renderManager.DrawMesh(lineBatchMesh, effect, ref identityMatrix, false);
                }

                this.NumOfLines = 0;
            }
        }

        /// <summary>
        /// Releases the vertex buffer and empties the list, and only after Initialize has run.
        /// </summary>
        public void Dispose()
        {
            if (this.isInitialize)
            {
                this.graphicsDevice.DestroyVertexBuffer(this.lineBatchMesh.VertexBuffer);
                this.lines.Clear();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // The list starts empty; DrawLine fills its slots.
            this.lines = new List<Line>();
            // Room for maxNumOfLines = 64 lines at two vertices each, so 128 entries;
            // UpdateVertexBuffer grows it on demand.
            this.vertexBufferData = new VertexPositionColor[this.maxNumOfLines * 2];

            // Sized for 64 lines (128 vertices) as a line list. On first initialization
            // indexBuffer is still null here; it is created and assigned to the mesh just below.
            this.lineBatchMesh = new Mesh(
                                         0,
                                         this.maxNumOfLines * 2,
                                         0,
                                         this.maxNumOfLines,
                                         new DynamicVertexBuffer(VertexPositionColor.VertexFormat),
                                         this.indexBuffer,
                                         PrimitiveType.LineList,
                                         0)
            {
                DisableBatch = true,
                ZOrder = 0f,
            };

            // The material receives WorldViewProj and LayerId from Render(Matrix) on each draw.
            this.effect = new LineBatchMaterial();

            lock (this)
            {
                // Must follow the mesh creation, because UpdateIndexBufferSize assigns the new
                // index buffer to lineBatchMesh; indices 0..127 cover the initial 128 vertices.
                UpdateIndexBufferSize(this.maxNumOfLines * 2);
            }

            // Set last, so if anything above throws, the next DrawLine calls Initialize again.
            this.isInitialize = true;
        }

        /// <summary>
        /// Initializes the circle.
        /// </summary>
        private static void InitializeSphere()
        {
            // Creates a list of points to represent a sphere.
            unitSphere = new Vector3[SphereLineCount * 2];

            // Each step of 2π/25 radians writes one segment as two points, the current angle and
            // the next. The circles are therefore stored as consecutive start/end pairs that
            // DrawCircle and DrawBoundingSphere read two at a time, in the order XY, XZ, YZ.
            float angleDelta = TwoPI / SphereResolution;
            int currentPoint = 0;

            // Xy loop
            float currentAngle = 0.0f;

            while (currentAngle < TwoPI)
            {
                unitSphere[currentPoint++] = new Vector3((float)Math.Cos(currentAngle), (float)Math.Sin(currentAngle), 0.0f);
                unitSphere[currentPoint++] = new Vector3((float)Math.Cos(currentAngle + angleDelta), (float)Math.Sin(currentAngle + angleDelta), 0.0f);
                currentAngle += angleDelta;
            }

            // XZ loop
            currentAngle = 0.0f;
            while (currentAngle < TwoPI)
            {
                unitSphere[currentPoint++] = new Vector3((float)Math.Cos(currentAngle), 0.0f, (float)Math.Sin(currentAngle));
                unitSphere[currentPoint++] = new Vector3((float)Math.Cos(currentAngle + angleDelta), 0.0f, (float)Math.Sin(currentAngle + angleDelta));
                currentAngle += angleDelta;
            }

            // YZ loop
            currentAngle = 0.0f;
            while (currentAngle < TwoPI)
            {
                unitSphere[currentPoint++] = new Vector3(0.0f, (float)Math.Cos(currentAngle), (float)Math.Sin(currentAngle));
                unitSphere[currentPoint++] = new Vector3(0.0f, (float)Math.Cos(currentAngle + angleDelta), (float)Math.Sin(currentAngle + angleDelta));
                currentAngle += angleDelta;
            }
        }

        /// <summary>
        /// Samples half of the ellipse x = radius·cos a, y = lenght·sin a (z = 0) at an angle step
        /// of radius / 2 radians, stored as start/end pairs. With radius 0.5 the step is 0.25 and
        /// semiCirclePoints = (int)(π / 0.25) · 2 + 2 = 12 · 2 + 2 = 26. The loop runs for a = 0,
        /// 0.5, …, 3.0 (seven passes); the first writes 2 entries and each later one 4, giving 2 +
        /// 6 · 4 = 26.
        /// </summary>
        private static void InitializeSemicircle(ref float radius, ref float lenght)
        {
            bool firstPass = true;
            double resolution = radius / 2.0f;

            Vector3 V1 = Vector3.Zero;
            Vector3 V2 = Vector3.Zero;
            Vector3 point1 = Vector3.Zero;
            Vector3 point2 = Vector3.Zero;

            // The step depends only on radius, so a larger radius gives fewer, longer segments.
            semiCirclePoints = ((int)(Math.PI / resolution) * 2) + 2;
            unitSemicircle = new Vector3[semiCirclePoints];

            float offsetX;
            float offsetY;
            int pointIndex = 0;

            // alphaP advances by two steps per pass: one to reach the segment's far end and one at
            // the bottom to start the next pass.
            for (double alphaP = 0; alphaP < Math.PI; )
            {
                V2.X = 0;
                V2.Y = 0;
                V2.Z = 0;

                // Ellipse point at alphaP; after the additions below, V2 and point2 both hold it
                // as the segment's start.
                offsetX = radius * (float)Math.Cos(alphaP);
                offsetY = lenght * (float)Math.Sin(alphaP);

                V2.X += offsetX;
                V2.Y += offsetY;
                point2.X = V2.X;
                point2.Y = V2.Y;
                point2.Z = V2.Z;

                alphaP += resolution;

                // Vector2 calc
                offsetX = radius * (float)Math.Cos(alphaP);
                offsetY = lenght * (float)Math.Sin(alphaP);

                V1.X = V2.X;
                V1.Y = V2.Y;
                V1.X += offsetX;
                V1.Y += offsetY;

                // From the second pass on, this first writes the segment joining the previous
                // pass's end point (point1, still holding the old value) to this pass's start, so
                // the polyline has no gaps. It must come before point1 is recomputed below.
                if (!firstPass)
                {
                    unitSemicircle[pointIndex] = point1;
                    pointIndex++;
                    unitSemicircle[pointIndex] = V2;
                    pointIndex++;
                }

                // V1 is V2 plus the ellipse point at the advanced angle, so subtracting point2
                // (equal to V2) leaves just that ellipse point: the segment's end.
                point1 = V1 - point2;

                // Sets to array
                unitSemicircle[pointIndex] = V2;
                pointIndex++;
                unitSemicircle[pointIndex] = point1;
                pointIndex++;

                firstPass = false;
                alphaP += resolution;
            }
        }

        /// <summary>
        /// Updates the IndexBuffer size if it is needed.
        ///
        /// NOTE: The size only for be increased.
        /// </summary>
        /// <param name="numIndices">The num indices.</param>
        private void UpdateIndexBufferSize(int numIndices)
        {
            // The buffer only grows: a request no larger than the current IndexCount leaves it
            // alone. The indices are 0, 1, 2, … so each consecutive pair of vertices forms one
            // line of the list.
            if (this.indexBuffer == null || this.indexBuffer.IndexCount < numIndices)
            {
                ushort[] indices = new ushort[numIndices];
                for (int i = 0; i < numIndices; i++)
                {
                    indices[i] = (ushort)i;
                }

                if (this.indexBuffer != null)
                {
                    // The old buffer is released before the replacement is created, attached to
                    // the mesh and bound.
                    this.graphicsDevice.DestroyIndexBuffer(this.indexBuffer);
                }

                this.indexBuffer = new IndexBuffer(indices);

                this.lineBatchMesh.IndexBuffer = this.indexBuffer;
                this.graphicsDevice.BindIndexBuffer(this.indexBuffer);
            }
        }

        /// <summary>
        /// Updates the vertex buffer.
        /// </summary>
        private void UpdateVertexBuffer()
        {
            // Returns without clearing buildVertexBuffer when nothing is queued, so a pending
            // rebuild stays pending.
            if (this.NumOfLines == 0 || this.lines.Count < this.NumOfLines)
            {
                return;
            }

            int neededSize = this.NumOfLines * 2;
            // Grows to double the need when the array is too small or exactly full: with 64 lines,
            // 128 vertices are needed, and the 128-entry array becomes 256.
            if (this.vertexBufferData.Length <= neededSize)
            {
                int newSize = neededSize * 2;
                Array.Resize(ref this.vertexBufferData, newSize);

                // The GPU vertex buffer is replaced with a new empty one whenever the array grows;
                // SetData below fills it.
                this.graphicsDevice.DestroyVertexBuffer(this.lineBatchMesh.VertexBuffer);
                this.lineBatchMesh.VertexBuffer = new DynamicVertexBuffer(VertexPositionColor.VertexFormat);

                // 0xffff lines × 2 = 131 070 = 128 × 1024 − 2, the most vertices Render(Matrix)
                // draws in one call, so the index buffer is capped at that size.
                int numIndices = Math.Min(newSize, 128 * 1024 - 2);

                lock (this)
                {
                    UpdateIndexBufferSize(numIndices);
                }
            }

            Line tmpLine;
            int vertexIndex;

            // Line i becomes vertices 2i (start) and 2i + 1 (end), both in the line's color,
            // matching the identity index buffer.
            for (int i = 0; i < this.NumOfLines; i++)
            {
                tmpLine = this.lines[i];
                vertexIndex = i * 2;
                this.vertexBufferData[vertexIndex].Color = tmpLine.Color;
                this.vertexBufferData[vertexIndex].Position = tmpLine.StartPoint;
                this.vertexBufferData[vertexIndex + 1].Color = tmpLine.Color;
                this.vertexBufferData[vertexIndex + 1].Position = tmpLine.EndPoint;
            }

            // The whole array is uploaded, including entries past 2 × NumOfLines left from longer
            // frames; NumVertices in Render(Matrix) keeps them from being drawn.
            this.lineBatchMesh.VertexBuffer.SetData(this.vertexBufferData);

            // Binds the refreshed vertex buffer on the device after each upload.
            this.graphicsDevice.BindVertexBuffer(this.lineBatchMesh.VertexBuffer);

            // Cleared only after a full upload; DrawLine sets it again on the next changed or
            // added slot.
            this.buildVertexBuffer = false;
        }
        #endregion
    }
}
