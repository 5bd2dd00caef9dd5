using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// Rectangle Collider.
    /// </summary>
    [DataContract]
    public class RectangleCollider : Collider2D
    {
        /// <summary>
        /// The instances.
        /// </summary>
        private static int instances = 0;

        /// <summary>
        /// The internal center.
        /// </summary>
        private Vector2 internalCenter;

        /// <summary>
        /// The position.
        /// </summary>
        private Vector2 position;

        /// <summary>
        /// The size.
        /// </summary>
        private Vector2 size;

        /// <summary>
        /// The debug shape color.
        /// </summary>
        private Color lineColor;

        /// <summary>
        /// Flag that indicates if the physic body is created.
        /// </summary>
        private bool isPhysicsBodyCreated;

        /// <summary>
        /// The cached rotation.
        /// </summary>
        private float cachedRotation;

        /// <summary>
        /// The size used for the cached origin to center distance.
        /// </summary>
        private Vector2 cachedSize;

        /// <summary>
        /// The origin used for the cached origin to center distance.
        /// </summary>
        private Vector2 cachedOrigin;

        /// <summary>
        /// Distance from origin to center.
        /// </summary>
        /// <remarks>
        /// This distance is relative to the transformations of the rectangle (scale, rotation and translation), 
        /// and it's used to get the real shapecenter in case of rotation.
        /// </remarks>
        private Vector2 originToCenter;

        /// <summary>
        /// Initializes a new instance of the <see cref="RectangleCollider" /> class.
        /// </summary>
        public RectangleCollider()
            : base("RectangleCollider" + instances++)
        {
            this.size = new Vector2(1.0f);
            this.lineColor = Color.Orange;
            // float.MaxValue never equals a real rotation, so the first Update always computes
            // originToCenter.
            this.cachedRotation = float.MaxValue;
        }

        /// <summary>
        /// Gets or sets the debug shape color.
        /// </summary>
        /// <value>
        /// The debug shape color.
        /// </value>
        public Color DebugLineColor
        {
            get
            {
                return this.lineColor;
            }

            set
            {
                this.lineColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the rectangle.
        /// </summary>
        /// <value>The size of the rectangle.</value>
        public Vector2 Size
        {
            get
            {
                return this.size;
            }

            set
            {
                // The physics body is created once from the transform's size, so a later change
                // here would not reach it.
                if (this.isPhysicsBodyCreated)
                {
                    throw new InvalidOperationException("The physics body is already created.");
                }

                // Update overwrites this value every frame from the transform rectangle and scale,
                // so a set size only lasts until then.
                this.size = value;
            }
        }

        /// <summary>
        /// Determines whether the specified polygon contain the specified point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>
        ///   <c>true</c> if the specified polygon contain the specified point; otherwise, <c>false</c>.
        /// </returns>
        public override bool Contain(Vector2 point)
        {
            Vector2[] point2D = this.GetPoints2D();
            return Collider2D.TestPointRectIntersection(point2D, point);
        }

        /// <summary>
        /// Checks the intersection against a <see cref="RectangleF" />.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="precise">if set to <c>true</c> a precise test will be made.</param>
        /// <returns>
        ///   <c>true</c> if <see cref="RectangleF" /> intersects; otherwise, <c>false</c>.
        /// </returns>
        public override bool Intersects(RectangleF rectangle, bool precise)
        {
            Transform2D transform2D = this.Transform2D;
            // With no rotation the rectangle stays axis-aligned, so a plain rectangle test is
            // exact and skips building the corner points.
            if (transform2D.Rotation == 0.0f)
            {
                RectangleF fatRectangle = new RectangleF();
                // The origin is a 0..1 fraction of the scaled width; with X = 100, origin 0.5
                // and width 40 the left edge is 100 - 20 = 80, plus the rectangle's own X.
                fatRectangle.X = transform2D.Rectangle.X + (transform2D.X - transform2D.Origin.X * transform2D.Rectangle.Width * transform2D.XScale);
                fatRectangle.Y = transform2D.Rectangle.Y + (transform2D.Y - transform2D.Origin.Y * transform2D.Rectangle.Height * transform2D.YScale);
                // Width, height and the origin offset above all use the scaled size.
                fatRectangle.Width = transform2D.Rectangle.Width * transform2D.XScale;
                fatRectangle.Height = transform2D.Rectangle.Height * transform2D.YScale;
                bool result = fatRectangle.Intersects(rectangle);
                return result;
            }

            Vector2[] points = this.GetPoints2D();
            // The precise path tests the rotated corners against the rectangle's corners.
            if (precise)
            {
                Vector2[] rectanglePoints = rectangle.GetPoints();
                return Collider2D.TestRectRectIntersection(points, rectanglePoints);
            }
            // The non-precise path uses the axis-aligned box around the rotated corners, which can
            // report hits the rotated shape does not touch.
            Vector2 min = Vector2.Min(Vector2.Min(points[0], points[1]), Vector2.Min(points[2], points[3]));
            Vector2 max = Vector2.Max(Vector2.Max(points[0], points[1]), Vector2.Max(points[2], points[3]));
            RectangleF fatRect = new RectangleF();
            fatRect.X = min.X;
            fatRect.Y = min.Y;
            fatRect.Width = max.X - min.X;
            fatRect.Height = max.Y - min.Y;
            return fatRect.Intersects(rectangle);
        }

        /// <summary>
        /// Performs FrustumCulling: checks whether this collider is inside camera frustum.
        /// </summary>
        /// <param name="camera">Camera used by the check.</param>
        /// <returns>
        /// Whether the collider is inside camera frustum.
        /// </returns>
        public override bool CullingTest(Camera2D camera)
        {
            if (camera == null)
            {
                // Without a camera the collider is treated as visible, so it is never culled.
                return true;
            }

            Vector3[] points3D = this.GetPoints3D();
            Vector3[] projectedPoints = new Vector3[points3D.Length];
            Vector2[] transformedPoints = new Vector2[points3D.Length];

            int iPoint;
            for (iPoint = 0; iPoint < projectedPoints.Length; iPoint++)
            {
                // Each corner is projected to screen space, with the draw order as depth.
                camera.Project(ref points3D[iPoint], out projectedPoints[iPoint]);
                projectedPoints[iPoint].ToVector2(out transformedPoints[iPoint]);
            }

            RectangleF screenRectangle = RenderManager.ScreenRectangle;
            // The screen test uses the axis-aligned box around the projected corners, so it can
            // keep a rotated shape that is just off screen.
            Vector2 min = Vector2.Min(Vector2.Min(transformedPoints[0], transformedPoints[1]), Vector2.Min(transformedPoints[2], transformedPoints[3]));
            Vector2 max = Vector2.Max(Vector2.Max(transformedPoints[0], transformedPoints[1]), Vector2.Max(transformedPoints[2], transformedPoints[3]));
            RectangleF rectangle = new RectangleF();
            rectangle.X = min.X;
            rectangle.Y = min.Y;
            rectangle.Width = max.X - min.X;
            rectangle.Height = max.Y - min.Y;
            return rectangle.Intersects(screenRectangle);
        }

        /// <summary>
        /// Checks the intersection against a another <see cref="Collider2D" />.
        /// </summary>
        /// <param name="collider">The collider.</param>
        /// <returns>
        ///   <c>true</c> if <see cref="Collider2D" /> intersects; otherwise, <c>false</c>.
        /// </returns>
        public override bool Intersects(Collider2D collider)
        {
            if (collider == null)
            {
                throw new ArgumentNullException("Collider cannot be null");
            }

            if (collider is RectangleCollider)
            {
                RectangleCollider rectangle = this;
                RectangleCollider other = collider as RectangleCollider;
                Transform2D transform2D = rectangle.Transform2D;
                Transform2D transform2D2 = other.Transform2D;
                // This shortcut is taken only when both rectangles are unrotated; otherwise the
                // rotated corners are tested.
                if (transform2D.Rotation == 0 && transform2D2.Rotation == 0)
                {
                    RectangleF fatRect = new RectangleF();
                    // Like the rectangle overload, this box includes Rectangle.X and
                    // Rectangle.Y.
                    fatRect.X = transform2D.Rectangle.X + (transform2D.X - transform2D.Origin.X * transform2D.Rectangle.Width * transform2D.XScale);
                    fatRect.Y = transform2D.Rectangle.Y + (transform2D.Y - transform2D.Origin.Y * transform2D.Rectangle.Height * transform2D.YScale);
                    fatRect.Width = transform2D.Rectangle.Width * transform2D.XScale;
                    fatRect.Height = transform2D.Rectangle.Height * transform2D.YScale;

                    RectangleF fatRect2 = new RectangleF();
                    fatRect2.X = transform2D2.Rectangle.X + (transform2D2.X - transform2D2.Origin.X * transform2D2.Rectangle.Width * transform2D2.XScale);
                    fatRect2.Y = transform2D2.Rectangle.Y + (transform2D2.Y - transform2D2.Origin.Y * transform2D2.Rectangle.Height * transform2D2.YScale);
                    fatRect2.Width = transform2D2.Rectangle.Width * transform2D2.XScale;
                    fatRect2.Height = transform2D2.Rectangle.Height * transform2D2.YScale;

                    return fatRect.Intersects(fatRect2);
                }

                Vector2[] points2D = rectangle.GetPoints2D();
                Vector2[] point2D2 = other.GetPoints2D();
                return Collider2D.TestRectRectIntersection(points2D, point2D2);
            }

            // A circle is tested against the rotated corners, using its center and radius.
            if (collider is CircleCollider)
            {
                RectangleCollider rectangle = this;
                CircleCollider circle = collider as CircleCollider;
                Vector2 center = circle.CircleCenter;
                Vector2[] rectPoints = rectangle.GetPoints2D();
                if (Collider2D.TestRectCircleIntersection(rectPoints, ref center, circle.CircleRadius))
                {
                    return true;
                }
            }
            else if (collider is PerPixelCollider)
            {
                // The pixel test is handed to the PerPixelCollider, with this rectangle as its
                // argument.
                return (collider as PerPixelCollider).Intersects(this);
            }

            // A circle that does not intersect, or any other collider type, ends here as no hit.
            return false;
        }

        /// <summary>
        /// Draws the debug lines.
        /// </summary>
        /// <param name="lineBatch">The Line2DBatcher batcher.</param>
        public override void DrawDebugLines(LineBatch2D lineBatch)
        {
            if (lineBatch == null)
            {
                throw new ArgumentNullException("lineBatch2D cannot be null.");
            }

            Vector2[] rect = this.GetPoints2D();
            float drawOrder = this.Transform2D.DrawOrder;
            // Edges 0-1, 2-3, 1-2 and 3-0 together close the outline in corner order.
            lineBatch.DrawLineVM(ref rect[0], ref rect[1], ref this.lineColor, drawOrder);
            lineBatch.DrawLineVM(ref rect[2], ref rect[3], ref this.lineColor, drawOrder);
            lineBatch.DrawLineVM(ref rect[1], ref rect[2], ref this.lineColor, drawOrder);
            lineBatch.DrawLineVM(ref rect[3], ref rect[0], ref this.lineColor, drawOrder);
        }

        /// <summary>
        /// Gets the points2D.
        /// </summary>
        /// <returns>Vertex of rectangle.</returns>
        public Vector2[] GetPoints2D()
        {
            // Corners are built clockwise from the top-left, around internalCenter with the
            // current size: p1 top-left, p2 top-right, p3 bottom-right, p4 bottom-left.
            Vector2 p1 = new Vector2(this.internalCenter.X - this.size.X / 2.0f, this.internalCenter.Y - this.size.Y / 2.0f);
            Vector2 p2 = new Vector2(p1.X + this.size.X, p1.Y);
            Vector2 p3 = p1 + this.size;
            Vector2 p4 = new Vector2(p1.X, p1.Y + this.size.Y);

            float rot = this.Transform2D.Rotation;

            Vector2[] point2D;
            if (rot != 0)
            {
                point2D = new Vector2[4];
                float cos = (float)Math.Cos(rot);
                float sin = (float)Math.Sin(rot);

                // This offset makes the rotation pivot on internalCenter rather than the world
                // origin, so the center stays fixed while the corners turn around it.
                float offsetX = -(this.internalCenter.X * cos) + (this.internalCenter.Y * sin) + this.internalCenter.X;
                float offsetY = -(this.internalCenter.X * sin) - (this.internalCenter.Y * cos) + this.internalCenter.Y;

                point2D[0] = new Vector2((p1.X * cos) - (p1.Y * sin) + offsetX, (p1.X * sin) + (p1.Y * cos) + offsetY);
                point2D[1] = new Vector2((p2.X * cos) - (p2.Y * sin) + offsetX, (p2.X * sin) + (p2.Y * cos) + offsetY);
                point2D[2] = new Vector2((p3.X * cos) - (p3.Y * sin) + offsetX, (p3.X * sin) + (p3.Y * cos) + offsetY);
                point2D[3] = new Vector2((p4.X * cos) - (p4.Y * sin) + offsetX, (p4.X * sin) + (p4.Y * cos) + offsetY);
            }
            else
            {
                point2D = new[] { p1, p2, p3, p4 };
            }

            return point2D;
        }

        /// <summary>
        /// Gets the points3 d.
        /// </summary>
        /// <returns>Vertex of rectangle.</returns>
        public Vector3[] GetPoints3D()
        {
            float drawOrder = this.Transform2D.DrawOrder;
            // This matches GetPoints2D, with the draw order added as Z on every corner.
            Vector3 p1 = new Vector3(this.internalCenter.X - this.size.X / 2.0f, this.internalCenter.Y - this.size.Y / 2.0f, drawOrder);
            Vector3 p2 = new Vector3(p1.X + this.size.X, p1.Y, drawOrder);
            // Z of size is 0, so p3 keeps the draw order from p1.
            Vector3 p3 = p1 + this.size.ToVector3(0);
            Vector3 p4 = new Vector3(p1.X, p1.Y + this.size.Y, drawOrder);

            float rot = this.Transform2D.Rotation;

            Vector3[] point3D;
            if (rot != 0)
            {
                point3D = new Vector3[4];
                float cos = (float)Math.Cos(rot);
                float sin = (float)Math.Sin(rot);

                float offsetX = -(this.internalCenter.X * cos) + (this.internalCenter.Y * sin) + this.internalCenter.X;
                float offsetY = -(this.internalCenter.X * sin) - (this.internalCenter.Y * cos) + this.internalCenter.Y;

                point3D[0] = new Vector3((p1.X * cos) - (p1.Y * sin) + offsetX, (p1.X * sin) + (p1.Y * cos) + offsetY, drawOrder);
                point3D[1] = new Vector3((p2.X * cos) - (p2.Y * sin) + offsetX, (p2.X * sin) + (p2.Y * cos) + offsetY, drawOrder);
                point3D[2] = new Vector3((p3.X * cos) - (p3.Y * sin) + offsetX, (p3.X * sin) + (p3.Y * cos) + offsetY, drawOrder);
                point3D[3] = new Vector3((p4.X * cos) - (p4.Y * sin) + offsetX, (p4.X * sin) + (p4.Y * cos) + offsetY, drawOrder);
            }
            else
            {
                point3D = new[] { p1, p2, p3, p4 };
            }

            return point3D;
        }

        /// <summary>
        /// Updates the rectangle.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            float scaleX = this.Transform2D.XScale;
            float scaleY = this.Transform2D.YScale;
            // Size follows the transform rectangle and scale on every frame.
            this.size.X = this.Transform2D.Rectangle.Width * scaleX;
            this.size.Y = this.Transform2D.Rectangle.Height * scaleY;

            this.position.X = this.Transform2D.Rectangle.X + this.Transform2D.X + this.ShapeCenter.X;
            this.position.Y = this.Transform2D.Rectangle.Y + this.Transform2D.Y + this.ShapeCenter.Y;

            // originToCenter depends on the size, origin and rotation, so it is recomputed
            // whenever any of them changes.
            if (this.cachedRotation != this.Transform2D.Rotation || this.cachedSize != this.size || this.cachedOrigin != this.Transform2D.Origin)
            {
                this.cachedRotation = this.Transform2D.Rotation;
                this.cachedSize = this.size;
                this.cachedOrigin = this.Transform2D.Origin;

                float widthOrigin = this.Transform2D.Origin.X;
                float heightOrigin = this.Transform2D.Origin.Y;

                // With origin 0.5 the offset is zero; with origin 0 and a width of 40 it is 20
                // before rotation.
                this.originToCenter = new Vector2(0.5f - widthOrigin, 0.5f - heightOrigin);
                this.originToCenter.X = this.originToCenter.X * this.size.X;
                this.originToCenter.Y = this.originToCenter.Y * this.size.Y;

                // Rotating about Z (roll) turns the offset by the 2D rotation, giving the true
                // shape center under rotation.
                Quaternion tempQuat = Quaternion.CreateFromYawPitchRoll(0.0f, 0.0f, this.Transform2D.Rotation);
                this.originToCenter = Vector2.Transform(this.originToCenter, tempQuat);
            }

            this.internalCenter.X = this.position.X + this.originToCenter.X;
            this.internalCenter.Y = this.position.Y + this.originToCenter.Y;
        }

        /// <summary>
        /// Creates the phy object.
        /// </summary>
        /// <param name="simulation">physic simulation.</param>
        /// <returns>
        /// PhysicBody representation.
        /// </returns>
        protected internal override PhysicsBody2D CreatePhysicObject(Simulation2D simulation)
        {
            // Setting this flag makes Size reject changes from now on.
            this.isPhysicsBodyCreated = true;

            // The body takes the scaled size, the origin and the rotation straight from the
            // transform, not the collider's internal center.
            return simulation.CreateRectangle(
                new Vector2(this.Transform2D.X, this.Transform2D.Y),
               this.Transform2D.Rectangle.Width * this.Transform2D.XScale,
               this.Transform2D.Rectangle.Height * this.Transform2D.YScale,
               this.Transform2D.Origin,
               this.Transform2D.Rotation);
        }
    }
}
