namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    using System;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// RectangleCollider (designed for entity picking on the viewport)
    /// </summary>
    public class EditorRectangleCollider2D : Behavior
    {
        /// <summary>
        /// The instances
        /// </summary>
        private static int instances;

        /// <summary>
        /// The origin 2D relative to the screen origin
        /// </summary>
        protected internal Vector2 ShapeCenter;

        /// <summary>
        /// The dimension without antialias.
        /// </summary>
        private Vector2 size;

        /// <summary>
        /// an extra area to ignore
        /// </summary>
        private float extraArea;

        /// <summary>
        /// Gets or sets the size of the rectangle.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public Vector2 Size
        {
            set
            {
                this.size = value;
            }

            get
            {
                return this.size;
            }
        }

        /// <summary>
        /// Gets or sets the center.
        /// </summary>
        /// <value>
        /// The center.
        /// </value>
        public Vector2 Center
        {
            set
            {
                this.ShapeCenter = value;
            }

            get
            {
                return this.ShapeCenter;
            }
        }

        /// <summary>
        /// Gets and sets transform View.
        /// </summary>
        [RequiredComponent]
        public Transform2D Transform2D { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorRectangleCollider2D" /> class.
        /// </summary>
        public EditorRectangleCollider2D()
            : base("EditorRectangleCollider" + (instances++), FamilyType.Math)
        {
            // Only a starting value; Initialize and every Update overwrite it from the transform's
            // rectangle and scale.
            this.size = new Vector2(1);
            // This margin is split in half on each side, so the hit area is 20 units wider and
            // taller than the drawn rectangle and thin sprites remain clickable.
            this.extraArea = 20;
        }

        /// <summary>
        /// Check if contain the specified point
        /// </summary>
        /// <param name="point">The specified 2D point</param>
        /// <returns>True if the poin is contained.</returns>
        public bool Contain(Vector2 point)
        {
            return TestPointRectIntersection(this.GetPoints2D(), point);
        }

        /// <summary>
        /// Tests the point rect intersection.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="point">The point.</param>
        /// <returns>True if the element contain the rect.</returns>
        protected static bool TestPointRectIntersection(Vector2[] points, Vector2 point)
        {
            // Expects exactly four corners in winding order. The point is inside only if it lies
            // on the non-negative side of every edge, so a point on an edge counts as inside, and
            // a reversed winding (for example, from a negative scale) rejects every point.
            bool inside = true;

            for (int i = 0; i < 4; i++)
            {
                int next = (i + 1) % 4;
                // 2D cross product of the edge vector with the vector from the edge's start to the
                // point; its sign tells which side of the edge the point lies on.
                float crossproduct = (points[next].X - points[i].X) * (point.Y - points[i].Y) - (point.X - points[i].X) * (points[next].Y - points[i].Y);

                if (crossproduct < 0)
                {
                    inside = false;
                    break;
                }
            }

            return inside;
        }

        /// <summary>
        /// Gets the points 2D.
        /// </summary>
        /// <returns>An array of 2D points</returns>
        public Vector2[] GetPoints2D()
        {
            Vector2 origin = this.Transform2D.Origin;

            // Corners are measured from the origin point: with a width of 100 and an origin of
            // 0.5, x runs from -60 to 60 once the 10-unit half margin is included.
            float offsetX = -(this.size.X * origin.X + (this.extraArea / 2));
            float offsetY = -(this.size.Y * origin.Y + (this.extraArea / 2));
            float rightOffset = (this.size.X * (1 - origin.X)) + (this.extraArea / 2);
            float bottomOffset = (this.size.Y * (1 - origin.Y)) + (this.extraArea / 2);

            Vector2 localPosition = this.Transform2D.Position;

            Vector2 leftTop = new Vector2(offsetX, offsetY);
            Vector2 rightTop = new Vector2(rightOffset, offsetY);
            Vector2 rightBottom = new Vector2(rightOffset, bottomOffset);
            Vector2 leftBottom = new Vector2(offsetX, bottomOffset);

            float rotation = this.Transform2D.Rotation;

            // Corners are rotated about the origin point before being moved to the position, so
            // the box turns around the same pivot as the sprite.
            if (rotation != 0)
            {
                Matrix rotMatrix = Matrix.CreateRotationZ(rotation);
                Vector2.Transform(ref leftTop, ref rotMatrix, out leftTop);
                Vector2.Transform(ref rightTop, ref rotMatrix, out rightTop);
                Vector2.Transform(ref rightBottom, ref rotMatrix, out rightBottom);
                Vector2.Transform(ref leftBottom, ref rotMatrix, out leftBottom);
            }

            // The order left-top, right-top, right-bottom, left-bottom is the winding that
            // TestPointRectIntersection depends on.
            return new[]
            {
                localPosition + leftTop,
                localPosition + rightTop,
                localPosition + rightBottom,
                localPosition + leftBottom,
            };
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // Computed here as well as in Update, so Contain works before the first frame has
            // updated.
            this.UpdateSize();
        }

        /// <summary>
        /// Update the component action.
        /// </summary>
        /// <param name="gameTime">The frame game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            this.UpdateSize();
        }

        /// <summary>
        /// Updates the size.
        /// </summary>
        private void UpdateSize()
        {
            float xScale = this.Transform2D.XScale;
            float yScale = this.Transform2D.YScale;

            this.size.X = this.Transform2D.Rectangle.Width * xScale;
            this.size.Y = this.Transform2D.Rectangle.Height * yScale;
        }
    }
}
