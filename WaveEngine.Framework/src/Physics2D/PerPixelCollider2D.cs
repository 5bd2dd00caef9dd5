/*
 * Builds a 2D collider whose shape is the set of texels in a loaded texture with alpha above a
 * threshold. Initialize calls UpdateTexture, which loads the texture and builds a boolean mask
 * that sets isReady; changing Threshold or TexturePath after that rebuilds it. Each Update
 * rebuilds the world matrix from Transform2D and caches the transformed corners and an
 * axis-aligned bounding box. The query methods share that matrix and mask: a cheap corner or box
 * test runs first, then solid texels are walked in world or partner space. Queries made before the
 * mask exists report no hit, except a coarse rectangle test.
 */
namespace WaveEngine.Framework.Physics2D
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Managers;
    using WaveEngine.Framework.Services;
    using WaveEngine.Physics;

    /// <summary>
    /// PerPixel Collider2D Entity
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class PerPixelCollider2D : Collider2D
    {
        /// <summary>
        /// The instances
        /// </summary>
        private static int instances;

        /// <summary>
        /// The matrix
        /// </summary>
        private Matrix matrix;

        /// <summary>
        /// The left top
        /// </summary>
        private Vector2 leftTop;

        /// <summary>
        /// The right top
        /// </summary>
        private Vector2 rightTop;

        /// <summary>
        /// The left bottom
        /// </summary>
        private Vector2 leftBottom;

        /// <summary>
        /// The right bottom
        /// </summary>
        private Vector2 rightBottom;

        /// <summary>
        /// The bounding rectangle
        /// </summary>
        private RectangleF boundingRectangle;

        /// <summary>
        /// The texture
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// The texture path
        /// </summary>
        private string texturePath;

        /// <summary>
        /// The is global asset
        /// </summary>
        private bool isGlobalAsset;

        /// <summary>
        /// The last is global asset
        /// </summary>
        private bool currentIsGlobalAsset;

        /// <summary>
        /// The texture data
        /// </summary>
        private bool[] textureData;

        /// <summary>
        /// The threshold
        /// </summary>
        [DataMember]
        private float threshold;

        /// <summary>
        /// The last threshold
        /// </summary>
        private float currentThreshold;

        /// <summary>
        /// The disposed
        /// </summary>
        protected bool disposed;

        /// <summary>
        /// The is ready
        /// </summary>
        private bool isReady;

        /// <summary>
        /// The platform
        /// </summary>
        private Platform platform;

        /// <summary>
        /// Initializes a new instance of the <see cref="PerPixelCollider2D"/> class.
        /// </summary>
        public PerPixelCollider2D()
            : base("PerPixelCollider" + instances++)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerPixelCollider2D" /> class.
        /// </summary>
        /// <param name="texturePath">The texture path.</param>
        /// <param name="threshold">The threshold.</param>
        /// <exception cref="ArgumentException">TexturePath cannot be null. </exception>
        public PerPixelCollider2D(string texturePath, float threshold)
            : base("PerPixelCollider" + instances++)
        {
            // A null or empty path is rejected here, though the property setter and the
            // parameterless constructor accept one; an empty path leaves the collider never ready.
            if (string.IsNullOrEmpty(texturePath))
            {
                throw new ArgumentException("TexturePath can not be null.");
            }

            // The field is set directly because the component is not initialized yet, so the
            // setter's reload would not run anyway.
            this.threshold = threshold;
            // Going through the setter only stores the path at this point; the texture is loaded
            // later when Initialize calls UpdateTexture.
            this.TexturePath = texturePath;
        }

        /// <summary>
        /// Gets or sets the threshold.
        /// </summary>
        /// <value>
        /// The threshold.
        /// </value>
        public float Threshold
        {
            get
            {
                return this.threshold;
            }

            set
            {
                this.threshold = value;

                // The mask is rebuilt only after initialization and only when the value differs
                // from currentThreshold, the threshold used for the mask in use.
                if (this.isInitialized && this.threshold != this.currentThreshold)
                {
                    this.UpdateTexture();
                }
            }
        }

        /// <summary>
        /// Gets the texture.
        /// </summary>
        /// <value>
        /// The texture.
        /// </value>
        public Texture2D Texture
        {
            get
            {
                return this.texture;
            }
        }

        /// <summary>
        /// Gets or sets the texture path.
        /// </summary>
        /// <value>
        /// The texture path.
        /// </value>
        [DataMember]
        [RenderPropertyAsAsset(AssetType.Texture)]
        public string TexturePath
        {
            get
            {
                return this.texturePath;
            }

            set
            {
                this.texturePath = value;
                // Unlike Threshold, any assignment after initialization reloads, even one that
                // repeats the current path.
                if (this.isInitialized)
                {
                    this.UpdateTexture();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PerPixelCollider2D"/> is global asset.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is global asset; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsGlobalAsset
        {
            get
            {
                return this.isGlobalAsset;
            }

            set
            {
                // The global or scene asset choice can only be made before initialization, because
                // the setter throws afterwards.
                if (this.isInitialized)
                {
                    throw new InvalidOperationException("Asset has already initialized.");
                }

                this.isGlobalAsset = value;

                if (this.isInitialized && this.currentIsGlobalAsset != this.isGlobalAsset)
                {
                    this.UpdateTexture();
                }
            }
        }

        /// <summary>
        /// Defaults the values.
        /// </summary>
        protected override void DefaultValues()
        {
            // The base defaults are applied first; these then reset the per-instance state so the
            // collider starts not ready and with no loaded texture recorded as global.
            base.DefaultValues();

            this.matrix = default(Matrix);
            this.lineColor = Color.OrangeRed;

            this.isReady = false;
            this.currentIsGlobalAsset = false;
        }

        /// <summary>
        /// Determines whether the specified point is contained.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>
        ///   <c>true</c> if the specified point is contained; otherwise, <c>false</c>.
        /// </returns>
        public override bool Contain(Vector2 point)
        {
            // Without a mask and texture the texel lookup below cannot run, so an unready collider
            // contains no point.
            if (!this.isReady)
            {
                return false;
            }

            Matrix inverse;
            // Inverting the world matrix maps the world point back into the rectangle's local
            // units, before origin, scale, rotation and position were applied.
            Matrix.Invert(ref this.matrix, out inverse);
            Vector2.Transform(ref point, ref inverse, out point);

            // Local units are scaled to texel indices. For example, with a rectangle 100 wide and
            // a texture 50 wide, a local X of 30 gives texel column 15.
            int imageIndexX = (int)(point.X * this.texture.Width / this.Transform2D.Rectangle.Width);
            int imageIndexY = (int)(point.Y * this.texture.Height / this.Transform2D.Rectangle.Height);
            // The mask is stored row-major, one entry per texel, in the same order GetData
            // returned the colors.
            int index = (imageIndexY * this.texture.Width) + imageIndexX;

            // The column and row are checked separately as well as the flat index, because an
            // out-of-range column could still give an in-range flat index on a neighbouring row.
            if (index < 0 || index >= this.textureData.Length ||
                imageIndexX >= this.texture.Width || imageIndexX < 0 ||
                imageIndexY >= this.texture.Height || imageIndexY < 0)
            {
                return false;
            }

            return this.textureData[index];
        }

        /// <summary>
        /// Determines whether the specified rectangle intersects.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="precise">if set to <c>true</c> [precise].</param>
        /// <returns>
        ///   <c>true</c> if the specified rectangle intersects; otherwise, <c>false</c>.
        /// </returns>
        public override bool Intersects(RectangleF rectangle, bool precise)
        {
            if (!this.isReady)
            {
                // When not ready, a coarse query reports an overlap and a precise one reports
                // none.
                return !precise;
            }

            if (precise)
            {
                // The precise path tests the rectangle's four corners as a polygon against each
                // solid texel.
                return this.TestRectPPCIntersection(rectangle.GetPoints());
            }
            else
            {
                bool result;
                // The coarse path compares only the cached axis-aligned box from the last Update,
                // which may be larger than the rotated sprite.
                this.boundingRectangle.Intersects(ref rectangle, out result);
                return result;
            }
        }

        /// <summary>
        /// Test if this rectangle is visible by camera
        /// </summary>
        /// <param name="camera">Camera to test</param>
        /// <returns>The rectangle is visible</returns>
        public override bool CullingTest(Camera2D camera)
        {
            // An unready collider is treated as not visible.
            if (!this.isReady)
            {
                return false;
            }

            // With no camera there is nothing to cull against, so the collider counts as visible.
            if (camera == null)
            {
                return true;
            }

            // The draw order serves as the Z value, so each corner is projected at the depth the
            // sprite is drawn.
            float depth = this.Transform2D.DrawOrder;

            Vector3 pos;
            // These are the four world corners; each is projected to screen space and the results
            // are boxed.
            Vector2[] vertices = this.GetBoundingPoints();
            Vector3[] results = new Vector3[vertices.Length];
            Vector2[] positions = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].ToVector3(depth, out pos);
                camera.Project(ref pos, out results[i]);
                results[i].ToVector2(out positions[i]);
            }

            // The minimum and maximum of the four projected corners give a screen-space box that
            // encloses the rotated sprite.
            var minVertex = Vector2.Min(Vector2.Min(positions[0], positions[1]), Vector2.Min(positions[2], positions[3]));
            var maxVertex = Vector2.Max(Vector2.Max(positions[0], positions[1]), Vector2.Max(positions[2], positions[3]));
            RectangleF projectedRectangle = new RectangleF()
            {
                X = minVertex.X,
                Y = minVertex.Y,
                Width = maxVertex.X - minVertex.X,
                Height = maxVertex.Y - minVertex.Y,
            };

            VirtualScreenManager virtualScreenManager = camera.UsedVirtualScreen;

            // Visibility is an overlap test between the projected box and the platform's screen
            // rectangle.
            return projectedRectangle.Intersects(this.platform.ScreenRectangle);
        }

        /// <summary>
        /// Determines if there is an overlap between the specified Collider2Ds.
        /// </summary>
        /// <param name="collider">The collider.</param>
        /// <returns>
        /// True if there is an overlap, false otherwise.
        /// </returns>
        public override bool Intersects(Collider2D collider)
        {
            // The readiness check comes before the null check, so a null collider passed to an
            // unready instance returns false instead of throwing.
            if (!this.isReady)
            {
                return false;
            }

            if (collider == null)
            {
                throw new ArgumentNullException("Collider cannot be null");
            }

            // Two per-pixel colliders both need a ready mask; otherwise they report no overlap.
            if (collider is PerPixelCollider2D)
            {
                if (!(collider as PerPixelCollider2D).isReady)
                {
                    return false;
                }

                PerPixelCollider2D ppcA = null;
                PerPixelCollider2D ppcB = null;

                // A is the collider with fewer texels. The loop below walks every texel of A, so
                // iterating the smaller mask means fewer lookups.
                if (this.textureData.Length > (collider as PerPixelCollider2D).textureData.Length)
                {
                    ppcA = collider as PerPixelCollider2D;
                    ppcB = this;
                }
                else
                {
                    ppcA = this;
                    ppcB = collider as PerPixelCollider2D;
                }

                Transform2D aTransform = ppcA.Transform2D;
                Transform2D bTransform = ppcB.Transform2D;

                int aWidth = (int)aTransform.Rectangle.Width;
                int aHeight = (int)aTransform.Rectangle.Height;
                int aTextureWidth = ppcA.texture.Width;
                int aTextureHeight = ppcA.texture.Height;
                // World units covered by one texel of A. For a 64-unit-wide rectangle and a
                // 32-texel-wide texture this is 2.
                float unitToPixelWidthA = aTransform.Rectangle.Width / aTextureWidth;
                float unitToPixelHeightA = aTransform.Rectangle.Height / aTextureHeight;

                int bWidth = (int)bTransform.Rectangle.Width;
                int bHeight = (int)bTransform.Rectangle.Height;
                int bTextureWidth = ppcB.texture.Width;
                int bTextureHeight = ppcB.texture.Height;
                float unitToPixelWidthB = bTransform.Rectangle.Width / bTextureWidth;
                float unitToPixelHeightB = bTransform.Rectangle.Height / bTextureHeight;

                bool[] aTextureData = ppcA.textureData;
                bool[] bTextureData = ppcB.textureData;

                var aBounding = ppcA.boundingRectangle;
                var bBounding = ppcB.boundingRectangle;

                // The cached bounding boxes reject far-apart pairs before the per-texel walk.
                if (aBounding.Intersects(bBounding))
                {
                    Matrix aToBMatrix;
                    // Inverting B's matrix and multiplying A's matrix by it gives a transform from
                    // A's local space into B's local space, so every A texel can be looked up in
                    // B's mask directly.
                    Matrix.Invert(ref ppcB.matrix, out aToBMatrix);
                    Matrix.Multiply(ref ppcA.matrix, ref aToBMatrix, out aToBMatrix);

                    // With the row-vector layout, row one is the image of A's local X axis and row
                    // two of its local Y axis. yStep is added once per texel along a row and xStep
                    // once per row, each scaled to one texel of A.
                    Vector2 yStep = new Vector2(aToBMatrix.M11 * unitToPixelWidthA, aToBMatrix.M12 * unitToPixelHeightA);
                    Vector2 xStep = new Vector2(aToBMatrix.M21 * unitToPixelWidthA, aToBMatrix.M22 * unitToPixelHeightA);
                    // The translation row is where A's local point (0,0) lands in B's local space,
                    // the start of texel row 0.
                    Vector2 pos = new Vector2(aToBMatrix.M41, aToBMatrix.M42);

                    bool aPix, bPix;
                    Vector2 bPos;
                    int bX, bY;

                    // For example, with aToB equal to identity, A at 2 units per texel and B at
                    // 0.5, A's texel (1,0) lands at B local (2,0) and samples B column 4.
                    for (int yA = 0; yA < aTextureHeight; yA++)
                    {
                        // Each row restarts from its own starting point, so the per-column steps
                        // do not build up across rows.
                        bPos = pos;
                        for (int xA = 0; xA < aTextureWidth; xA++)
                        {
                            // Dividing by B's units per texel turns the local position into a B
                            // texel index; the cast truncates toward zero.
                            bX = (int)(bPos.X / unitToPixelWidthB);
                            bY = (int)(bPos.Y / unitToPixelHeightB);
                            // A texels that fall outside B's texture cannot overlap it and are
                            // skipped.
                            if (bX >= 0 && bX < bTextureWidth &&
                                bY >= 0 && bY < bTextureHeight)
                            {
                                aPix = aTextureData[xA + (yA * aTextureWidth)];
                                bPix = bTextureData[bX + (bY * bTextureWidth)];

                                if (aPix && bPix)
                                {
                                    return true;
                                }
                            }

                            // The position is advanced even when the texel was skipped, so it
                            // stays in step with xA.
                            bPos += yStep;
                        }

                        // Moves the starting point of the next row one texel of A along A's local
                        // Y axis.
                        pos += xStep;
                    }
                }

                // The boxes did not meet, or no texel pair was solid in both masks.
                return false;
            }
            else if (collider is RectangleCollider2D)
            {
                // A rectangle collider is checked through its four world corners, the same way as
                // a precise rectangle query.
                RectangleCollider2D otherCollider = collider as RectangleCollider2D;
                return this.TestRectPPCIntersection(otherCollider.GetPoints2D());
            }
            else if (collider is CircleCollider2D)
            {
                // Only this collider's mask is walked here; the circle is tested analytically.
                PerPixelCollider2D ppc = this;
                CircleCollider2D otherCollider = collider as CircleCollider2D;
                Vector2[] vertices = ppc.GetBoundingPoints();
                Vector2 circleCenter = otherCollider.CircleCenter;
                float squaredRadius = otherCollider.CircleRadius * otherCollider.CircleRadius;

                // The rotated corner quad is tested against the circle first, so the texel walk
                // runs only when the outlines can meet.
                if (Collider2D.TestRectCircleIntersection(vertices, ref circleCenter, squaredRadius))
                {
                    int aWidth = (int)ppc.Transform2D.Rectangle.Width;
                    int aHeight = (int)ppc.Transform2D.Rectangle.Height;
                    int aTextureWidth = ppc.texture.Width;
                    int aTextureHeight = ppc.texture.Height;
                    // World units per texel of this collider, the same scale as in the per-pixel
                    // pair test.
                    float unitToPixelWidthA = Transform2D.Rectangle.Width / aTextureWidth;
                    float unitToPixelHeightA = Transform2D.Rectangle.Height / aTextureHeight;

                    bool[] aTextureData = ppc.textureData;

                    bool aPix;
                    Vector2 aPos, yStep, xStep, pos;
                    // The steps come from this collider's own matrix, so positions are computed
                    // straight in world space rather than in another collider's space.
                    yStep.X = ppc.matrix.M11 * unitToPixelWidthA;
                    yStep.Y = ppc.matrix.M12 * unitToPixelHeightA;
                    xStep.X = ppc.matrix.M21 * unitToPixelWidthA;
                    xStep.Y = ppc.matrix.M22 * unitToPixelHeightA;
                    // World position of local point (0,0), where texel (0,0) starts.
                    pos.X = ppc.matrix.M41;
                    pos.Y = ppc.matrix.M42;

                    // Every texel is visited, but only solid texels have their world position
                    // computed.
                    for (int yA = 0; yA < aTextureHeight; yA++)
                    {
                        for (int xA = 0; xA < aTextureWidth; xA++)
                        {
                            aPix = aTextureData[xA + (yA * aTextureWidth)];

                            if (aPix)
                            {
                                // The world position is computed from scratch as start plus column
                                // times one step plus row times the other, so no running sum
                                // carries between texels.
                                aPos = pos + (yStep * xA) + (xStep * yA);
                                float squaredLength;
                                Vector2.DistanceSquared(ref aPos, ref circleCenter, out squaredLength);

                                // Squared distances are compared, which needs no square root; a
                                // texel exactly on the circle's edge does not count.
                                if (squaredLength < squaredRadius)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // Reached when the circle test fails, when no texel hits, or for any other collider
            // type, which is never reported as overlapping.
            return false;
        }

        /// <summary>
        /// Updates the bounding rectangle.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="transform">The transform.</param>
        private void UpdateBoundingRectangle(ref RectangleF rectangle, ref Matrix transform)
        {
            // The corner fields are overwritten on every Update and later reused by
            // DrawDebugLines.
            this.leftTop = new Vector2(rectangle.Left, rectangle.Top);
            this.rightTop = new Vector2(rectangle.Right, rectangle.Top);
            this.leftBottom = new Vector2(rectangle.Left, rectangle.Bottom);
            this.rightBottom = new Vector2(rectangle.Right, rectangle.Bottom);

            // Each corner is moved into world space by the matrix just built in Update.
            Vector2.Transform(ref this.leftTop, ref transform, out this.leftTop);
            Vector2.Transform(ref this.rightTop, ref transform, out this.rightTop);
            Vector2.Transform(ref this.leftBottom, ref transform, out this.leftBottom);
            Vector2.Transform(ref this.rightBottom, ref transform, out this.rightBottom);
            // Taking the minimum and maximum of the four rotated corners gives the axis-aligned
            // box that encloses them.
            var minVertex = Vector2.Min(Vector2.Min(this.leftTop, this.rightTop), Vector2.Min(this.leftBottom, this.rightBottom));
            var maxVertex = Vector2.Max(Vector2.Max(this.leftTop, this.rightTop), Vector2.Max(this.leftBottom, this.rightBottom));

            // Each value is truncated to an integer. For example, corners spanning X from 10.7 to
            // 20.2 give X 10 and width 9.
            this.boundingRectangle.X = (int)minVertex.X;
            this.boundingRectangle.Y = (int)minVertex.Y;
            this.boundingRectangle.Width = (int)(maxVertex.X - minVertex.X);
            this.boundingRectangle.Height = (int)(maxVertex.Y - minVertex.Y);
        }

        /// <summary>
        /// Gets the bounding points.
        /// </summary>
        /// <returns>Vecto2 Array.</returns>
        private Vector2[] GetBoundingPoints()
        {
            // Unlike the cached corner fields, this reads the current rectangle and allocates a
            // new array on every call.
            RectangleF boundingRectangle = this.Transform2D.Rectangle;
            Vector2[] bounding = new Vector2[4];
            bounding[0] = new Vector2(boundingRectangle.Left, boundingRectangle.Top);
            bounding[1] = new Vector2(boundingRectangle.Right, boundingRectangle.Top);
            bounding[2] = new Vector2(boundingRectangle.Right, boundingRectangle.Bottom);
            bounding[3] = new Vector2(boundingRectangle.Left, boundingRectangle.Bottom);

            // The corners are stored in order around the quad (left-top, right-top, right-bottom,
            // left-bottom), the ordering the polygon tests receive.
            Vector2.Transform(ref bounding[0], ref this.matrix, out bounding[0]);
            Vector2.Transform(ref bounding[1], ref this.matrix, out bounding[1]);
            Vector2.Transform(ref bounding[2], ref this.matrix, out bounding[2]);
            Vector2.Transform(ref bounding[3], ref this.matrix, out bounding[3]);

            // The matrix used is the one built by the most recent Update, so corners lag any
            // transform change made since then.
            return bounding;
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

            // The draw order is used as line depth so the outline sits at the sprite's layer.
            float depth = this.Transform2D.DrawOrder;

            // The four edges come from corners cached in the last Update, so nothing is drawn in
            // the right place before the first Update.
            lineBatch.DrawLine(ref this.leftTop, ref this.rightTop, ref this.lineColor, depth);
            lineBatch.DrawLine(ref this.leftBottom, ref this.rightBottom, ref this.lineColor, depth);
            lineBatch.DrawLine(ref this.rightTop, ref this.rightBottom, ref this.lineColor, depth);
            lineBatch.DrawLine(ref this.leftBottom, ref this.leftTop, ref this.lineColor, depth);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Runs the managed cleanup, then stops the finalizer from running for this instance.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Updates entity values.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            Transform2D transform2D = this.Transform2D;

            // With the row-vector layout the factors apply left to right. The origin offset comes
            // first, so scale and rotation pivot on the point at Origin of the rectangle's size;
            // then the result is placed at X, Y. For example, Origin (0.5, 0.5) on a 100 by 50
            // rectangle shifts by (-50, -25) to pivot on the centre.
            this.matrix = Matrix.CreateTranslation(new Vector3(-transform2D.Origin.X * transform2D.Rectangle.Width, -transform2D.Origin.Y * transform2D.Rectangle.Height, 0)) *
             Matrix.CreateScale(new Vector3(transform2D.XScale, transform2D.YScale, 1)) *
             Matrix.CreateRotationZ(transform2D.Rotation) *
             Matrix.CreateTranslation(new Vector3(transform2D.X, transform2D.Y, 0));

            // The bounding box and corners are refreshed right after the matrix, so the coarse
            // tests and debug drawing match this frame's transform.
            this.UpdateBoundingRectangle(ref transform2D.Rectangle, ref this.matrix);
        }

        /// <summary>
        /// Creates the physics 2D body.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <returns>The 2D body.</returns>
        protected internal override PhysicsBody2D CreatePhysicObject(Simulation2D simulation)
        {
            // The physics body is a polygon traced from the same mask. Its per-texel size is world
            // units per texel times the current scale, and it is placed at the entity's position;
            // rotation is not passed here.
            PhysicsBody2D body = simulation.CreatePolygonFromTexture(
                                    new Vector2(this.Transform2D.X, this.Transform2D.Y),
                                    this.textureData,
                                    this.Texture.Width,
                                    (this.Transform2D.Rectangle.Width / this.Texture.Width) * this.Transform2D.XScale,
                                    (this.Transform2D.Rectangle.Height / this.Texture.Height) * this.Transform2D.YScale);
            return body;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            // The base initialization runs first, so the asset containers the texture load relies
            // on are available.
            base.Initialize();

            // A disposed collider has already unloaded its texture and cannot be initialized
            // again.
            if (this.disposed)
            {
                throw new ObjectDisposedException("PerPixelCollider2D");
            }

            // The platform reference is kept for CullingTest, which compares against its screen
            // rectangle.
            this.platform = WaveServices.Platform;
            this.UpdateTexture();
        }

        /// <summary>
        /// Updates the texture.
        /// </summary>
        private void UpdateTexture()
        {
            // The previous texture is released only if one was loaded with an asset path.
            if (this.texture != null && !string.IsNullOrEmpty(this.texture.AssetPath))
            {
                // The texture is unloaded from the container it was loaded into, recorded in
                // currentIsGlobalAsset, not the current IsGlobalAsset value.
                if (this.currentIsGlobalAsset)
                {
                    WaveServices.Assets.Global.UnloadAsset(this.texture.AssetPath);
                }
                else
                {
                    this.Assets.UnloadAsset(this.texture.AssetPath);
                }

                // Clearing the texture and mask and marking the collider not ready before loading
                // means an empty path or a failed load leaves the queries returning their
                // not-ready results.
                this.textureData = null;
                this.texture = null;
                this.isReady = false;
            }

            // With no path set, the collider stays not ready and every query takes its early
            // return.
            if (string.IsNullOrEmpty(this.texturePath))
            {
                return;
            }

            // Global assets come from the shared container, others from this component's own asset
            // container.
            if (this.isGlobalAsset)
            {
                this.texture = WaveServices.Assets.Global.LoadAsset<Texture2D>(this.texturePath);
            }
            else
            {
                this.texture = this.Assets.LoadAsset<Texture2D>(this.texturePath);
            }

            // GetData returns one color per texel in row-major order, matching the indexing used
            // by all the mask lookups.
            Color[] textureArray = this.Texture.GetData();
            int textureArrayLength = textureArray.Length;
            this.textureData = new bool[textureArrayLength];

            for (int i = 0; i < textureArrayLength; i++)
            {
                // A texel is solid only when its alpha is strictly above the threshold, so a
                // threshold of 0 marks every texel with nonzero alpha solid.
                this.textureData[i] = textureArray[i].A > this.threshold;
            }

            // Recording the settings used lets the setters skip a reload that would not change
            // anything and lets the next reload unload from the right container.
            this.currentIsGlobalAsset = this.isGlobalAsset;
            this.currentThreshold = this.threshold;

            // Set last, after the texture and mask are both in place, since the queries
            // dereference both once this is true.
            this.isReady = true;
        }

        /// <summary>
        /// Determines whether [contains] intersects the specified points.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>
        /// <c>true</c> if the specified points contains; otherwise, <c>false</c>.
        /// </returns>
        private bool TestRectPPCIntersection(Vector2[] points)
        {
            // These corners come from the current matrix and are compared with the given points as
            // two quads before any texel is walked.
            Vector2[] vertices = this.GetBoundingPoints();
            Vector2[] bvertices = points;
            // If the two corner quads do not overlap, no texel can lie inside the other shape, so
            // the walk is skipped.
            if (Collider2D.TestRectRectIntersection(vertices, bvertices))
            {
                int aWidth = (int)this.Transform2D.Rectangle.Width;
                int aHeight = (int)this.Transform2D.Rectangle.Height;
                int aTextureWidth = this.texture.Width;
                int aTextureHeight = this.texture.Height;
                // World units covered by one texel of this collider, used to scale the matrix axes
                // into per-texel steps.
                float unitToPixelWidthA = Transform2D.Rectangle.Width / aTextureWidth;
                float unitToPixelHeightA = Transform2D.Rectangle.Height / aTextureHeight;

                bool[] aTextureData = this.textureData;

                bool aPix;
                Vector2 aPos, yStep, xStep, pos;
                // yStep is added once per column and follows the local X axis; xStep is added once
                // per row and follows the local Y axis.
                yStep.X = this.matrix.M11 * unitToPixelWidthA;
                yStep.Y = this.matrix.M12 * unitToPixelWidthA;
                xStep.X = this.matrix.M21 * unitToPixelHeightA;
                xStep.Y = this.matrix.M22 * unitToPixelHeightA;
                // World position of local point (0,0), where the walk starts.
                pos.X = this.matrix.M41;
                pos.Y = this.matrix.M42;

                // Returns at the first solid texel found inside the other quad, so the cost
                // depends on how early a hit occurs.
                for (int yA = 0; yA < aTextureHeight; yA++)
                {
                    for (int xA = 0; xA < aTextureWidth; xA++)
                    {
                        aPix = aTextureData[xA + (yA * aTextureWidth)];

                        if (aPix)
                        {
                            // Position of this texel in world space, computed from the start point
                            // and both steps.
                            aPos = pos + (yStep * xA) + (xStep * yA);

                            // The texel counts as overlapping when its world position lies inside
                            // the quad formed by the given points.
                            if (Collider2D.TestPointRectIntersection(bvertices, aPos))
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
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">True if release managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposing check and the disposed flag make the cleanup run at most once, and
            // only from the public Dispose.
            if (!this.disposed && disposing)
            {
                // Only a texture held in the component's own asset container is unloaded here; a
                // global one is left loaded.
                if (!this.IsGlobalAsset)
                {
                    this.Assets.UnloadAsset(this.TexturePath);
                }

                // Once this is set, Initialize throws ObjectDisposedException.
                this.disposed = true;
            }
        }
    }
}
