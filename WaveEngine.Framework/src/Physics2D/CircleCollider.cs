using System;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Physics2D.Entities;
using WaveEngine.Framework.Physics2D.Shapes;
using WaveEngine.Physics;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// Circle collider implementation
    /// </summary>
    public class CircleCollider : Collider2D
    {
        /// <summary>
        /// Static counter used to give each collider a distinct default name.
        /// </summary>
        private static int instances;
        private Vector2 position;

        private Vector2 internalCenter;
        private float cachedRotation;
        private Vector2 originToCenter;
        private Vector2 cachedSize;
        private Vector2 cachedOrigin;
        /// <summary>
        /// Half of the larger scaled side of the transform rectangle, recomputed every Update.
        /// </summary>
        private float internalRadio;

        private float radius;
        private Color lineColor;

        private bool isPhysicsBodyCreated;

        /// <summary>
        /// Gets or sets the color of the debug lines.
        /// </summary>
        /// <value>
        /// The color of the debug line.
        /// </value>
        public Color DebugLineColor
        {
            get { return this.lineColor; }
            set { this.lineColor = value; }
        }

        /// <summary>
        /// Gets the circle center.
        /// </summary>
        /// <value>
        /// The circle center.
        /// </value>
        public Vector2 CircleCenter
        {
            get { return this.internalCenter; }
        }

        /// <summary>
        /// Gets the circle radius.
        /// </summary>
        /// <value>
        /// The circle radius.
        /// </value>
        public float CircleRadius
        {
            // Example: a 100x60 rectangle gives internalRadio 50, and the default radius 0.5 gives
            // 50. This value, not internalRadio alone, is used for drawing, containment and
            // circle-circle tests.
            get { return this.internalRadio * this.radius * 2f; }
        }

        /// <summary>
        /// Gets or sets the Circle radius. The radius property is ignored if the transform component has got
        /// defined the Size space(Width and Height properties).
        /// </summary>
        /// <value>
        /// The Circle radius.
        /// </value>
        /// <exception cref="System.InvalidOperationException">Raised if the circle collider has been already created.</exception>
        public float Radius
        {
            get { return this.radius; }
            set
            {
                // Setting the radius after the body exists throws, because the body's size was
                // fixed when it was created.
                if (this.isPhysicsBodyCreated)
                {
                    throw new InvalidOperationException("The physics body has already created.");
                }

                this.radius = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleCollider"/> class.
        /// </summary>
        public CircleCollider()
            : base("CircleCollider" + instances++)
        {
            this.radius = 0.5f;
            this.ShapeCenter = Vector2.Zero;
            this.lineColor = Color.Red;
            // A rotation value no transform is expected to have, so the first Update recomputes
            // the center offset.
            this.cachedRotation = float.MaxValue;
        }

        /// <summary>
        /// Returns true if point is contained in the collider area
        /// </summary>
        /// <param name="point">point in local coordinates</param>
        /// <returns>Returns true if point is contained in the collider area</returns>
        public override bool Contain(Vector2 point)
        {
            Vector2 center = this.internalCenter;
            float radio = this.internalRadio * this.radius * 2;
            float dist = Vector2.Distance(point, center);
            // Strict comparison: a point exactly on the edge is outside.
            return dist < radio;
        }

        /// <summary>
        /// Tests intersection with the given boudingbox.
        /// </summary>
        /// <param name="rectangle">The boundingbox to test intersection with.</param>
        /// <returns>Returns whether the collider intersects with the given boudingbox.</returns>
        public override bool Intersects(RectangleF rectangle, bool precise)
        {
            if (precise)
            {
                Vector2[] points = rectangle.GetPoints();
                // The precise path uses the same radius as CircleRadius.
                return Collider2D.TestRectCircleIntersection(points, ref this.internalCenter, this.internalRadio * this.radius * 2);
            }
            else
            {
                // The coarse test uses the circle's axis-aligned bounding square, which also
                // reports hits near the corners outside the circle.
                RectangleF bounding = new RectangleF
                {
                    X = this.internalCenter.X - this.internalRadio,
                    Y = this.internalCenter.Y - this.internalRadio,
                    Width = this.internalRadio * 2,
                    Height = this.internalRadio * 2
                };

                return bounding.Intersects(rectangle);
            }
        }

        /// <summary>
        /// Culling method testing if the collider is visible.
        /// </summary>
        /// <param name="camera">camera</param>
        /// <returns>true if the collider is visible</returns>
        public override bool CullingTest(Camera2D camera)
        {
            if (camera == null)
            {
                // With no camera the collider is always treated as visible.
                return true;
            }

            Vector3 screenCenter3, screenEnd3, circleEnd3;
            // Despite its name, circleEnd3 holds the world center; circleCenter3 is a point one
            // radius to its right.
            this.internalCenter.ToVector3(this.Transform2D.DrawOrder, out circleEnd3);
            Vector3 circleCenter3 = new Vector3(circleEnd3.X + this.internalRadio, circleEnd3.Y, circleEnd3.Z);

            camera.Project(ref circleEnd3, out screenEnd3);
            camera.Project(ref circleCenter3, out screenCenter3);

            // The on-screen radius is the projected distance between the two points, so it
            // accounts for camera zoom.
            float radio = (screenCenter3 - screenEnd3).Length();

            RectangleF iamHere = RenderManager.ScreenRectangle;
            RectangleF bounding = new RectangleF
            {
                X = screenEnd3.X - radio,
                Y = screenEnd3.Y - radio,
                Width = radio * 2,
                Height = radio * 2
            };

            return bounding.Intersects(iamHere);
        }

        /// <summary>
        /// Returns true if this collider collides with the given collider
        /// </summary>
        /// <param name="collider">other collider</param>
        /// <returns>true if there is a collision</returns>
        public override bool Intersects(Collider2D collider)
        {
            // Rectangle and per-pixel colliders handle circle tests themselves, so the check is
            // delegated to them.
            if (collider is RectangleCollider || collider is PerPixelCollider)
            {
                return collider.Intersects(this);
            }

            if (collider is CircleCollider)
            {
                CircleCollider circle1 = this;
                CircleCollider circle2 = collider as CircleCollider;
                float d = (circle1.CircleCenter - circle2.CircleCenter).Length();
                // Strict comparison: circles that only touch do not intersect.
                return d < circle1.CircleRadius + circle2.CircleRadius;
            }
            else
            {
                // Any other collider type never collides with a circle.
                return false;
            }
        }

        /// <summary>
        /// Debug Draw lines of the collider shape.
        /// </summary>
        public override void DrawDebugLines(LineBatch2D lineBatch)
        {
            if (lineBatch == null)
            {
                throw new ArgumentNullException("lineBatch2D cannot be null.");
            }

            Vector2 center = this.internalCenter;
            float radio = this.internalRadio * this.radius * 2;

            lineBatch.DrawCircleVM(ref center, radio, ref this.lineColor, this.Transform2D.DrawOrder);
        }

        /// <summary>
        /// Update rectangle collider values
        /// </summary>
        /// <param name="gameTime">time elapsed since last update</param>
        protected override void Update(TimeSpan gameTime)
        {
            // Scale is applied to the rectangle size, so the circle grows with the transform.
            float escaleX = this.Transform2D.XScale;
            float escaleY = this.Transform2D.YScale;

            float w = this.Transform2D.Rectangle.Width * escaleX;
            float h = this.Transform2D.Rectangle.Height * escaleY;

            // The larger side sets the diameter, so non-square sprites get a circle enclosing both
            // sides.
            float dr = MathHelper.Max(w, h);
            this.internalRadio = dr / 2;

            this.position.X = this.Transform2D.Rectangle.X + this.Transform2D.X + this.ShapeCenter.X;
            this.position.Y = this.Transform2D.Rectangle.Y + this.Transform2D.Y + this.ShapeCenter.Y;

            // The offset from origin to center is recomputed when rotation, size or origin changes.
            if (this.cachedRotation != this.Transform2D.Rotation
                || this.cachedSize.X != w || this.cachedSize.Y != h
                || this.cachedOrigin.X != this.Transform2D.Origin.X || this.cachedOrigin.Y != this.Transform2D.Origin.Y)
            {
                this.cachedRotation = this.Transform2D.Rotation;
                this.cachedSize = new Vector2(w, h);
                this.cachedOrigin = this.Transform2D.Origin;

                float ox = this.Transform2D.Origin.X;
                float oy = this.Transform2D.Origin.Y;

                // Example: origin (0,0) on a 100x60 rectangle gives an offset of (50,30) before
                // rotation.
                this.originToCenter = new Vector2(0.5f - ox, 0.5f - oy);
                this.originToCenter.X = this.originToCenter.X * w;
                this.originToCenter.Y = this.originToCenter.Y * h;

                Quaternion rquat = Quaternion.CreateFromYawPitchRoll(0, 0, this.Transform2D.Rotation);
                this.originToCenter = Vector2.Transform(this.originToCenter, rquat);
            }

            this.internalCenter.X = this.position.X + this.originToCenter.X;
            this.internalCenter.Y = this.position.Y + this.originToCenter.Y;
        }

        /// <summary>
        /// Creates the physic object.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <returns>The created body</returns>
        protected internal override PhysicsBody2D CreatePhysicObject(Simulation2D simulation)
        {
            // Refreshes center and radius so the body matches the current transform.
            this.Update(TimeSpan.Zero);

            // The origin is forced to the center before the body is built, overwriting the
            // transform's own value.
            this.Transform2D.Origin = Vector2.Center;
            Vector2 position = this.internalCenter;
            var backgroundRadius = this.internalRadio * this.radius * 2;
            PhysicsBody2D body = simulation.CreateCircle(position, backgroundRadius, Transform2D.Origin, Transform2D.Rotation);
            // From here on the Radius setter throws.
            this.isPhysicsBodyCreated = true;

            return body;
        }
    }
}
