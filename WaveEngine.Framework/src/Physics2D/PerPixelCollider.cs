/*
 * A collider that tests 2D collisions pixel by pixel against a texture's alpha mask. Initialize
 * loads the texture and turns its alpha channel into a boolean mask. Update rebuilds the
 * local-to-world matrix from Transform2D and caches the transformed corners and the axis-aligned
 * bounds. The intersection methods first run a cheap bounds or corner test. Only if that passes do
 * they walk the mask pixel by pixel, so Initialize and at least one Update must have run before
 * any test is meaningful.
 */
using System;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// Class to test collisions using Pixel-In-Box test.
    /// </summary>
    public class PerPixelCollider : Collider2D
    {
        /// <summary>
        /// Shared counter used only to give each instance a distinct name: the first becomes
        /// "PerPixelCollider0", the next "PerPixelCollider1", and so on.
        /// </summary>
        private static int instances;
        /// <summary>
        /// Local-to-world transform rebuilt in Update; its M11/M12 and M21/M22 rows give the world
        /// step per local unit along x and y, and M41/M42 give the world position of the local
        /// origin.
        /// </summary>
        private Matrix matrix;
        /// <summary>
        /// The four world-space corners of Transform2D.Rectangle, cached by UpdateBoundingRectangle
        /// and read only by DrawDebugLines.
        /// </summary>
        private Vector2 leftTop;
        private Vector2 rightTop;
        private Vector2 leftBottom;
        private Vector2 rightBottom;
        /// <summary>
        /// Axis-aligned world bounds of the cached corners, with every component truncated to whole
        /// units; used for the cheap rejection tests.
        /// </summary>
        private RectangleF boundingRectangle;
        private Color lineColor;

        private Texture2D texture;
        private string texturePath;
        private bool isGlobalAsset;
        /// <summary>
        /// Row-major opacity mask with one entry per texel, where pixel (x, y) sits at index x + y
        /// * texture.Width; true means the pixel's alpha exceeded the threshold.
        /// </summary>
        private bool[] textureData;
        private float threshold;

        /// <summary>
        /// The disposed flag.
        /// </summary>
        protected bool disposed;

        /// <summary>
        /// Gets or sets debug line color when RenderManager DebugLines is enabled.
        /// </summary>
        public Color DebugLineColor
        {
            get { return this.lineColor; }
            set { this.lineColor = value; }
        }

        /// <summary>
        /// Gets the Threshold that determine the collider pixel acceptance using Alpha component.
        /// </summary>
        public float Threshold
        {
            get { return this.threshold; }
        }

        /// <summary>
        /// Gets the texture.
        /// </summary>
        public Texture2D Texture
        {
            get { return this.texture; }
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        public string TexturePath
        {
            get { return this.texturePath; }
            protected set { this.texturePath = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is asset global.
        /// This property should be set before the initialization process (before Initialize method).
        /// </summary>
        public bool IsGlobalAsset
        {
            get
            {
                return this.isGlobalAsset;
            }

            set
            {
                // Initialize chooses the asset container from this flag only once, so changing it
                // afterwards would leave the texture loaded from one container and unloaded from
                // another.
                if (this.isInitialized)
                {
                    throw new InvalidOperationException("Asset has already initialized.");
                }

                this.isGlobalAsset = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerPixelCollider"/> class.
        /// </summary>
        /// <param name="texturePath">The texture path.</param>
        /// <param name="threshold">The alpha threshold.</param>
        public PerPixelCollider(string texturePath, float threshold)
            : base("PerPixelCollider" + instances++)
        {
            // Null or empty paths are rejected here because Initialize would otherwise fail later
            // when loading the texture.
            if (string.IsNullOrEmpty(texturePath))
            {
                throw new ArgumentException("TexturePath can not be null.");
            }

            // Placeholder only; Update overwrites the matrix before it is used for any meaningful
            // test.
            this.matrix = new Matrix();
            this.threshold = threshold;
            this.TexturePath = texturePath;
            this.lineColor = Color.OrangeRed;
        }

        /// <summary>
        /// Returns if a point in contained in the collider shape
        /// </summary>
        /// <param name="point">Coordinates of point to test</param>
        /// <returns>True if the transformed point is contained</returns>
        public override bool Contain(Vector2 point)
        {
            // The inverse maps the world point back into the collider's unrotated, unscaled local
            // space, whose coordinates are then used directly as mask column and row.
            Matrix inverse;
            Matrix.Invert(ref this.matrix, out inverse);
            Vector2.Transform(ref point, ref inverse, out point);

            int x = (int)point.X;
            int y = (int)point.Y;
            int index = x + (y * this.texture.Width);

            // The x and y range checks are needed besides the index check, because an x past the
            // width still yields a valid index in the next row. For example, with width 10, the
            // point (12, 0) gives index 12, which lands in row 1, and only the x check rejects it.
            if (index < 0 || index >= this.textureData.Length || x >= this.texture.Width || x < 0 || y >= this.texture.Height || y < 0)
            {
                return false;
            }

            return this.textureData[index];
        }

        /// <summary>
        /// Returns whether the rectangle intersects with the current collider
        /// </summary>
        /// <param name="rectangle">Rectangle to test.</param>
        /// <param name="precise">Use precise collision, this can be heavy in cpu.</param>
        /// <returns>True if there is collision, false otherwise</returns>
        public override bool Intersects(RectangleF rectangle, bool precise)
        {
            // Precise mode walks every opaque pixel against the rectangle's corners; the other
            // mode compares only the truncated axis-aligned bounds from the last Update.
            if (precise)
            {
                return this.TestRectPPCIntersection(rectangle.GetPoints());
            }
            else
            {
                bool intersects;
                this.boundingRectangle.Intersects(ref rectangle, out intersects);
                return intersects;
            }
        }

        /// <summary>
        /// Returns whether the shape intersects with the viewport
        /// </summary>
        /// <param name="camera">Camera to test</param>
        /// <returns>True if intersects, false otherwise</returns>
        public override bool CullingTest(Camera2D camera)
        {
            // Without a camera the collider is treated as visible rather than culled.
            if (camera == null)
            {
                return true;
            }

            float zIndex = this.Transform2D.DrawOrder;
            Vector3 vector;
            Vector2[] points = this.GetBoundingPoints();
            Vector3[] points3D = new Vector3[points.Length];
            Vector2[] points2D = new Vector2[points.Length];

            // Each corner is placed at the draw-order depth, projected by the camera and flattened
            // to screen space. The loop relies on GetBoundingPoints returning exactly four points,
            // which the min/max code below reads by index.
            for (int i = 0; i < points.Length; i++)
            {
                points[i].ToVector3(zIndex, out vector);
                camera.Project(ref vector, out points3D[i]);
                points3D[i].ToVector2(out points2D[i]);
            }

            RectangleF screen = RenderManager.ScreenRectangle;

            Vector2 minV = Vector2.Min(Vector2.Min(points2D[0], points2D[1]), Vector2.Min(points2D[2], points2D[3]));
            Vector2 maxV = Vector2.Max(Vector2.Max(points2D[0], points2D[1]), Vector2.Max(points2D[2], points2D[3]));

            // The screen-space box encloses the projected corners, so a rotated shape is tested by
            // its enclosing box and may count as visible when only that box touches the screen.
            RectangleF rectangle = new RectangleF()
            {
                X = minV.X,
                Y = minV.Y,
                Width = maxV.X - minV.X,
                Height = maxV.Y - minV.Y,
            };

            return rectangle.Intersects(screen);
        }

        /// <summary>
        /// Returns whether the shape intersects with the current collider
        /// </summary>
        /// <param name="collider">Collider to test.</param>
        /// <returns>True if there is collision, false otherwise</returns>
        public override bool Intersects(Collider2D collider)
        {
            if (collider == null)
            {
                throw new ArgumentNullException("Collider cannot be null");
            }

            // Pixel-vs-pixel test: the collider with the smaller mask, or this one when both masks
            // are equal in size, becomes ppc1. Its pixels are walked one by one and looked up in
            // ppc2's mask.
            if (collider is PerPixelCollider)
            {
                PerPixelCollider ppc1, ppc2;
                PerPixelCollider ppc = (collider as PerPixelCollider);

                if (this.textureData.Length > ppc.textureData.Length)
                {
                    ppc1 = ppc;
                    ppc2 = this;
                }
                else
                {
                    ppc1 = this;
                    ppc2 = ppc;
                }

                Transform2D transform = ppc1.Transform2D,
                            transform2 = ppc2.Transform2D;
                float width1 = transform.Rectangle.Width, height1 = transform.Rectangle.Height;
                int xTexture1 = ppc1.texture.Width, yTexture1 = ppc1.texture.Height;
                float xScale1 = width1 / xTexture1, yScale1 = height1 / yTexture1;
                float width2 = transform2.Rectangle.Width, height2 = transform2.Rectangle.Height;
                int xTexture2 = ppc2.texture.Width, yTexture2 = ppc2.texture.Height;
                float xScale2 = width2 / xTexture2, yScale2 = height2 / yTexture2;

                bool[] ppc1TextureData = ppc1.textureData, ppc2TextureData = ppc2.textureData;
                RectangleF rct1 = ppc1.boundingRectangle, rct2 = ppc2.boundingRectangle;

                // Overlapping axis-aligned bounds are a necessary condition, so disjoint bounds
                // skip the per-pixel walk entirely.
                if (rct1.Intersects(rct2))
                {
                    // For each pixel from texture 1
                    bool ppc1HasNotEmptyPixel, ppc2HasNotEmptyPixel; 
                    Vector2 pointBeingTested;
                    int xInto2, yInto2;

                    // Multiplying ppc1's matrix by the inverse of ppc2's gives a transform from
                    // ppc1's local space straight into ppc2's local space. This lets the loop step
                    // through ppc2 coordinates without going through world space.
                    Matrix ppc1ToP2Matrix;
                    Matrix.Invert(ref ppc2.matrix, out ppc1ToP2Matrix);
                    Matrix.Multiply(ref ppc1.matrix, ref ppc1ToP2Matrix, out ppc1ToP2Matrix);

                    // The matrix rows are scaled by ppc1's units-per-texel, so adding moveRight
                    // advances one texel column and adding moveDown advances one texel row, both
                    // expressed in ppc2 local units.
                    Vector2 moveRight;
                    moveRight.X = ppc1ToP2Matrix.M11 * xScale1;
                    moveRight.Y = ppc1ToP2Matrix.M12 * yScale1;

                    Vector2 moveDown;
                    moveDown.X = ppc1ToP2Matrix.M21 * xScale1;
                    moveDown.Y = ppc1ToP2Matrix.M22 * yScale1;

                    // ppc1's local origin in ppc2 space, i.e. where texel (0, 0) of ppc1 lands;
                    // each row restarts from it after moveDown is added.
                    Vector2 firstColumn;
                    firstColumn.X = ppc1ToP2Matrix.M41;
                    firstColumn.Y = ppc1ToP2Matrix.M42;
                    for (int y1 = 0; y1 < yTexture1; y1++)
                    {
                        pointBeingTested = firstColumn;
                        for (int x1 = 0; x1 < xTexture1; x1++)
                        {
                            // map to texture2 value
                            xInto2 = (int)(pointBeingTested.X / xScale2);
                            yInto2 = (int)(pointBeingTested.Y / yScale2);
                            if ((0 <= xInto2 && xInto2 < xTexture2) && (0 <= yInto2 && yInto2 < yTexture2))
                            {
                                // check colour
                                ppc1HasNotEmptyPixel = ppc1TextureData[x1 + y1 * xTexture1];
                                ppc2HasNotEmptyPixel = ppc2TextureData[xInto2 + yInto2 * xTexture2];
                                if (ppc1HasNotEmptyPixel)
                                {
                                    if (ppc2HasNotEmptyPixel)
                                    {
                                        // The first texel that is opaque in both masks ends the
                                        // search; the method only reports whether any overlap
                                        // exists, not where.
                                        return true;
                                    }
                                }
                            }

                            pointBeingTested += moveRight;
                        }

                        firstColumn += moveDown;
                    }
                }

                return false;
            }

            // Rectangle colliders reuse the same corner-then-pixel test as the precise rectangle
            // overload.
            if (collider is RectangleCollider)
            {
                RectangleCollider convCollider = collider as RectangleCollider;
                return this.TestRectPPCIntersection(convCollider.GetPoints2D());
            }

            if (collider is CircleCollider)
            {
                PerPixelCollider ppcCollider = this;
                CircleCollider convCollider = collider as CircleCollider;

                Vector2[] points = ppcCollider.GetBoundingPoints();
                Vector2 circleCenter = convCollider.CircleCenter;
                float circleRadius = convCollider.CircleRadius;

                // The transformed corners are checked against the circle first, so the pixel walk
                // runs only when the quad and the circle can touch.
                if (Collider2D.TestRectCircleIntersection(points, ref circleCenter, circleRadius))
                {
                    float width1 = ppcCollider.Transform2D.Rectangle.Width, height1 = ppcCollider.Transform2D.Rectangle.Height;
                    int xTexture1 = ppcCollider.texture.Width, yTexture1 = ppcCollider.texture.Height;
                    float xScale1 = this.Transform2D.Rectangle.Width / xTexture1, yScale1 = this.Transform2D.Rectangle.Height / yTexture1;
                    bool[] ppcTextureData = ppcCollider.textureData;

                    bool ppcHasNotEmptyPixel;
                    Vector2 pointBeingTested, moveRight, moveDown;
                    // These steps map texel offsets straight into world space using this
                    // collider's own matrix. The world position of texel (x1, y1) is firstColumn +
                    // moveRight * x1 + moveDown * y1.
                    moveRight.X = ppcCollider.matrix.M11 * xScale1;
                    moveRight.Y = ppcCollider.matrix.M12 * yScale1;
                    moveDown.X = ppcCollider.matrix.M21 * xScale1;
                    moveDown.Y = ppcCollider.matrix.M22 * yScale1;
                    Vector2 firstColumn;
                    firstColumn.X = ppcCollider.matrix.M41;
                    firstColumn.Y = ppcCollider.matrix.M42;
                    for (int y1 = 0; y1 < yTexture1; y1++)
                    {
                        for (int x1 = 0; x1 < xTexture1; x1++)
                        {
                            // determine if point is empty
                            ppcHasNotEmptyPixel = ppcTextureData[x1 + y1 * xTexture1];

                            if (ppcHasNotEmptyPixel)
                            {
                                // get coordinations
                                pointBeingTested = firstColumn + (moveRight * x1) + (moveDown * y1);

                                // check if exists within circle
                                float dist;
                                Vector2.Distance(ref pointBeingTested, ref circleCenter, out dist);
                                // The comparison is strict, so an opaque texel lying exactly on
                                // the circle edge does not count as a hit.
                                if (dist < circleRadius)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // Collider types other than PerPixelCollider, RectangleCollider and CircleCollider
            // never report an intersection.
            return false;
        }

        /// <summary>
        /// Updates the bounding rectangle.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="transform">The transform.</param>
        private void UpdateBoundingRectangle(ref RectangleF rectangle, ref Matrix transform)
        {
            // The corners are kept in fields so DrawDebugLines can draw the same quad that the
            // bounds were computed from.
            this.leftTop = new Vector2(rectangle.Left, rectangle.Top);
            this.rightTop = new Vector2(rectangle.Right, rectangle.Top);
            this.leftBottom = new Vector2(rectangle.Left, rectangle.Bottom);
            this.rightBottom = new Vector2(rectangle.Right, rectangle.Bottom);

            Vector2.Transform(ref this.leftTop, ref transform, out this.leftTop);
            Vector2.Transform(ref this.rightTop, ref transform, out this.rightTop);
            Vector2.Transform(ref this.leftBottom, ref transform, out this.leftBottom);
            Vector2.Transform(ref this.rightBottom, ref transform, out this.rightBottom);

            Vector2 min = Vector2.Min(Vector2.Min(this.leftTop, this.rightTop), Vector2.Min(this.leftBottom, this.rightBottom));
            Vector2 max = Vector2.Max(Vector2.Max(this.leftTop, this.rightTop), Vector2.Max(this.leftBottom, this.rightBottom));

            // Truncation to int shrinks fractional bounds. For example, min.X = 3.7 gives X = 3,
            // and a span of 10.9 gives Width = 10, so the box can be up to nearly a unit narrower
            // than the true extent.
            this.boundingRectangle.X = (int)min.X;
            this.boundingRectangle.Y = (int)min.Y;
            this.boundingRectangle.Width = (int)(max.X - min.X);
            this.boundingRectangle.Height = (int)(max.Y - min.Y);
        }

        /// <summary>
        /// Returns all the bounding points.
        /// </summary>
        /// <returns>An array of vector</returns>
        private Vector2[] GetBoundingPoints()
        {
            // Unlike the cached corner fields, these points are recomputed on every call from the
            // current matrix.
            RectangleF rectangle = this.Transform2D.Rectangle;

            // The corners are ordered left-top, right-top, right-bottom, left-bottom, going round
            // the quad's edges in sequence.
            Vector2[] points = new Vector2[4];
            points[0] = new Vector2(rectangle.Left, rectangle.Top);
            points[1] = new Vector2(rectangle.Right, rectangle.Top);
            points[2] = new Vector2(rectangle.Right, rectangle.Bottom);
            points[3] = new Vector2(rectangle.Left, rectangle.Bottom);

            Vector2.Transform(ref points[0], ref this.matrix, out points[0]);
            Vector2.Transform(ref points[1], ref this.matrix, out points[1]);
            Vector2.Transform(ref points[2], ref this.matrix, out points[2]);
            Vector2.Transform(ref points[3], ref this.matrix, out points[3]);

            return points;
        }

        /// <summary>
        /// Draws the debug lines.
        /// </summary>
        /// <param name="lineBatch">The line batch.</param>
        public override void DrawDebugLines(LineBatch2D lineBatch)
        {
            if (lineBatch == null)
            {
                throw new ArgumentNullException("lineBatch2D cannot be null.");
            }

            // The lines come from the corners cached by the last Update, so they lag any transform
            // change made since then.
            float zIndex = this.Transform2D.DrawOrder;
            lineBatch.DrawLineVM(ref this.leftTop, ref this.rightTop, ref this.lineColor, zIndex);
            lineBatch.DrawLineVM(ref this.leftBottom, ref this.rightBottom, ref this.lineColor, zIndex);
            lineBatch.DrawLineVM(ref this.rightTop, ref this.rightBottom, ref this.lineColor, zIndex);
            lineBatch.DrawLineVM(ref this.leftBottom, ref this.leftTop, ref this.lineColor, zIndex);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // GC.SuppressFinalize is called after cleanup because releasing the texture has
            // already been done here.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Update method called after update logic.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            Transform2D transform = this.Transform2D;
            // Row-vector composition applied left to right: shift so the origin point (a 0..1
            // fraction of the rectangle size) sits at zero, then scale, rotate about Z, and
            // finally move to the entity position. For example, Origin (0.5, 0.5) on a 64x32
            // rectangle first shifts by (-32, -16).
            this.matrix = Matrix.CreateTranslation(new Vector3(-transform.Origin.X * transform.Rectangle.Width, -transform.Origin.Y * transform.Rectangle.Height, 0.0f)) *
                            Matrix.CreateScale(new Vector3(transform.XScale, transform.YScale, 1.0f)) *
                            Matrix.CreateRotationZ(transform.Rotation) *
                            Matrix.CreateTranslation(new Vector3(transform.X, transform.Y, 0.0f));

            this.UpdateBoundingRectangle(ref transform.Rectangle, ref this.matrix);
        }

        /// <summary>
        /// Creates the physic object.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <returns>The created physic object</returns>
        protected internal override PhysicsBody2D CreatePhysicObject(Simulation2D simulation)
        {
            // The world size of one texel is passed per axis as rectangle size divided by texture
            // size times the transform scale. For example, width 64, texture width 32 and XScale 2
            // give 4 world units per texel. The texture width tells the simulation where each mask
            // row ends.
            PhysicsBody2D result = simulation.CreatePolygonFromTexture(new Vector2(this.Transform2D.X, this.Transform2D.Y), this.textureData, this.Texture.Width, this.Transform2D.Rectangle.Width / this.Texture.Width * this.Transform2D.XScale, this.Transform2D.Rectangle.Height / this.Texture.Height * this.Transform2D.YScale);
            return result;
        }

        /// <summary>
        /// Initializes the texture.
        /// </summary>
        protected override void Initialize()
        {
            // base.Initialize runs before the disposed check, so the base initialization still
            // happens on a disposed instance before the exception.
            base.Initialize();

            if (this.disposed)
            {
                throw new ObjectDisposedException("ImageAtlasRenderer");
            }

            if (this.isGlobalAsset)
            {
                this.texture = WaveServices.Assets.Global.LoadAsset<Texture2D>(this.TexturePath);
            }
            else
            {
                this.texture = Assets.LoadAsset<Texture2D>(this.TexturePath);
            }

            // The mask is built once here, so a threshold or texture change after initialization
            // has no effect on collisions.
            Color[] textureTypeData = this.Texture.GetData();
            int length = textureTypeData.Length;
            this.textureData = new bool[length];

            for (int i = 0; i < length; i++)
            {
                // A pixel counts only when its alpha is strictly greater than the threshold. For
                // example, with a threshold of 128, alpha 128 is rejected and alpha 129 is
                // accepted.
                this.textureData[i] = textureTypeData[i].A > this.threshold;
            }
        }

        /// <summary>
        /// Tests the PPC intersection.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>true if intersects, false otherwise</returns>
        private bool TestRectPPCIntersection(Vector2[] points)
        {
            Vector2[] firstPoints = this.GetBoundingPoints();
            Vector2[] secondPoints = points;
            // A corner-based quad test runs first, so the per-pixel walk is skipped when the two
            // quads cannot overlap.
            if (Collider2D.TestRectRectIntersection(firstPoints, secondPoints))
            {
                float width = this.Transform2D.Rectangle.Width, height = this.Transform2D.Rectangle.Height;
                int xTexture = this.texture.Width, yTexture = this.texture.Height;
                float xScale = width / xTexture, yScale = height / yTexture;
                bool[] array = this.textureData;

                bool hasNotEmptyPixel;
                Vector2 pointBeingTested;
                Vector2 moveRight = new Vector2(this.matrix.M11 * xScale, this.matrix.M12 * xScale);
                Vector2 moveDown = new Vector2(this.matrix.M21 * yScale, this.matrix.M22 * yScale);
                Vector2 firstColumn = new Vector2(this.matrix.M41, this.matrix.M42);
                for (int y1 = 0; y1 < yTexture; y1++)
                {
                    for (int x1 = 0; x1 < xTexture; x1++)
                    {
                        // determine if point is empty
                        hasNotEmptyPixel = array[x1 + y1 * xTexture];

                        if (hasNotEmptyPixel)
                        {
                            // get coordinations
                            pointBeingTested = firstColumn + (moveRight * x1) + (moveDown * y1);
                            // Each opaque texel's world position is tested against the polygon
                            // formed by the given corners, and the first one inside ends the
                            // search.
                            if (Collider2D.TestPointRectIntersection(secondPoints, pointBeingTested))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">True to release managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed guard makes repeated calls harmless, since the texture is unloaded at
            // most once.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Global assets are shared and are left loaded; only a texture taken from the
                    // scene's own assets is unloaded here.
                    if (!this.IsGlobalAsset)
                    {
                        this.Assets.UnloadAsset(this.TexturePath);
                    }

                    // The flag is set only on the disposing path, so Dispose(false) leaves the
                    // instance usable and does not block a later Dispose(true).
                    this.disposed = true;
                }
            }
        }
    }
}
