namespace WaveEditor.GTK.Controls.Drawables.Curves
{
    using Cairo;
    using Math = System.Math;
    using Rectangle = Cairo.Rectangle;
    using Models;
    using Models.Curves;
    using WaveEditor.GTK.Controls.Extensions;
    using WaveEngine.Common.Math;

    /// <summary>
    /// The drawable of a simple key frame "line", it is used to display a key frame
    /// whose out control point is linked with his in control point, so only a line is necessary to 
    /// talk with the user.
    /// </summary>
    internal class SingleKeyFrameLineDrawable : DrawableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleKeyFrameLineDrawable" /> class.
        /// </summary>
        /// <param name="keyPoint">The keyframe to draw.</param>
        public SingleKeyFrameLineDrawable(KeyPoint keyPoint)
        {
            this.KeyPoint = keyPoint;
        }

        /// <summary>
        /// Gets or sets the default color used to draw.
        /// </summary>
        public Cairo.Color Color { get; set; }

        /// <summary>
        /// Gets or sets the reference system used to draw.
        /// </summary>
        public ReferenceSystem2 ReferenceSystem { get; internal set; }

        /// <summary>
        /// Gets the keyframe drawed.
        /// </summary>
        public KeyPoint KeyPoint { get; private set; }

        /// <summary>
        /// Gets the point hovered of the key frame line.
        /// </summary>
        public Cairo.PointD? HoveredPoint { get; private set; }

        /// <summary>
        /// Draws the drawable.
        /// </summary>
        /// <param name="context">The Cairo context to use to draw.</param>
        public override void Draw(Cairo.Context context)
        {
            if (this.ReferenceSystem == null)
            {
                return;
            }

            // Position must be set before GetObjectArea, which builds the hit area from it.
            this.Position = this.GetLinePosition();
            this.ObjectArea = this.GetObjectArea();

            context.SetSourceColor(this.Color);

            // assumes the key frame value (will be located at the key frame Y location in cartessian space) has this aspect:
            //   v
            //   |
            // --|X------
            var lineWidth = context.LineWidth;

            // Doubles the line width while hovered, pressed or dragged so the line stands out.
            if (State != DrawableState.None)
            {
                context.LineWidth = context.LineWidth * 2;
            }

            // The line starts at the origin's X and extends rightward by Size.Width pixels; Size
            // comes from outside this class.
            context.MoveTo(this.Position.X, this.Position.Y);
            context.LineTo(this.Position.X + this.Size.Width, this.Position.Y);
            context.Stroke();

            // Restores the width so the doubling does not affect later drawables.
            context.LineWidth = lineWidth;
        }

        /// <summary>
        /// Checks if a specified point (x,y) is in the drawable.
        /// </summary>
        /// <param name="x">The X position of the point to check (in cartessian form).</param>
        /// <param name="y">The Y poistion of the point to check (in cartesian form).</param>
        /// <returns>True if the point is inside the key frame line.</returns>
        public override bool IsCollidingWith(double x, double y)
        {
            // Only the base area test decides a hit; any point in the rectangle counts, with no
            // distance check to the line.
            var isColliding = base.IsCollidingWith(x, y);

            if (isColliding)
            {
                // point in cartessian form relative to the reference system
                var cartesianPoint = Vector2.Divide(Vector2.Subtract(new PointD(x, y).AsVector(), this.ReferenceSystem.CoordinatesOrigin), this.ReferenceSystem.DirectorVector).AsPoint();
                this.HoveredPoint = cartesianPoint;

                return isColliding;
            }

            // Cleared on a miss so no stale hover point remains.
            this.HoveredPoint = null;

            return isColliding;
        }

        private Cairo.PointD GetLinePosition()
        {
            // X is fixed at the reference origin, so the line always starts on the Y axis whatever
            // the key frame's time.
            var x = this.ReferenceSystem.CoordinatesOrigin.X;
            var y = this.KeyPoint.Point.ProjectAsPoint(this.ReferenceSystem).Y;

            // the key frame point is presented in the Y axis, so, ignore his X
            return new Cairo.PointD(x, y);
        }

        /// <summary>
        /// The rectangle's top-left corner is the line start and it extends Size.Height downward,
        /// so the line runs along its top edge.
        /// </summary>
        private Cairo.Rectangle GetObjectArea()
        {
            return new Rectangle(
                Position.X,
                Position.Y,
                Size.Width,
                Size.Height);
        }
    }
}
