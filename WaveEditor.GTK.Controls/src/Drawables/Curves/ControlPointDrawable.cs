namespace WaveEditor.GTK.Controls.Drawables.Curves
{
    using Cairo;
    using Models;
    using Models.Curves;
    using WaveEditor.GTK.Controls.Extensions;

    /// <summary>
    /// The drawable of a control point.
    /// </summary>
    internal class ControlPointDrawable : DrawableObject
    {
        private readonly KeyPoint keyPoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlPointDrawable" /> class.
        /// </summary>
        /// <param name="keyPoint">The keyframe with inherits the control point.</param>
        /// <param name="type">The type of control point to draw.</param>
        public ControlPointDrawable(KeyPoint keyPoint, ControlPointType type)
        {
            this.keyPoint = keyPoint;
            this.Type = type;
            this.Size = new Gdk.Size(10, 10);
        }

        /// <summary>
        /// Gets or sets the color used to draw the control point.
        /// </summary>
        public Cairo.Color Color { get; set; }

        /// <summary>
        /// Gets or sets the color used when the control point is active (hovered, pressed or dragging), used to draw.
        /// </summary>
        public Cairo.Color ActiveColor { get; set; }

        /// <summary>
        /// Gets or sets the reference system used to draw.
        /// </summary>
        public ReferenceSystem2 ReferenceSystem { get; internal set; }

        /// <summary>
        /// Gets the type of control point to draw.
        /// </summary>
        public ControlPointType Type { get; private set; }

        /// <summary>
        /// Gets the control point drawn.
        /// </summary>
        public ControlPoint ControlPoint
        {
            get
            {
                return this.GetControlPoint();
            }
        }

        /// <summary>
        /// Gets the keyframe of the control point.
        /// </summary>
        public KeyPoint KeyPoint
        {
            get
            {
                return this.keyPoint;
            }
        }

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

            // Position and ObjectArea are refreshed on every draw, so hit testing follows the last
            // projection; until the first draw with a reference system they keep their old values.
            this.Position = this.ControlPoint.Point.ProjectAsPoint(this.ReferenceSystem);
            // The hit box is centred on the projected point; with the 10x10 size it spans 5 pixels
            // on each side.
            this.ObjectArea = new Rectangle(Position.X - this.Size.Width / 2, Position.Y - this.Size.Height / 2, Size.Width, Size.Height);

            if (this.State != DrawableState.None)
            {
                context.SetSourceColor(this.ActiveColor);
            }
            else
            {
                context.SetSourceColor(this.Color);
            }

            var position = this.ControlPoint.Point.ProjectAsPoint(this.ReferenceSystem);
            var lineWidth = context.LineWidth;

            if (State != DrawableState.None)
            {
                context.LineWidth = context.LineWidth * 2;
            }

            // While dragging, the handle is drawn as an unfilled ring with radius Width / 1.5
            // (about 6.7 for width 10), so it is larger than the resting radius of 5.
            if (this.State == DrawableState.Dragging)
            {
                context.Arc(position.X, position.Y, this.Size.Width / 1.5, 0, 2 * System.Math.PI);
            }
            else
            {
                context.Arc(position.X, position.Y, this.Size.Width / 2, 0, 2 * System.Math.PI);
                // Fill consumes the path, so the Stroke after it draws nothing in this branch;
                // only the dragging ring gets an outline.
                context.Fill();
            }

            context.Stroke();

            // Draws the handle arm from the control point back to its key frame, using the widened
            // line width while the handle is active.
            context.MoveTo(position);
            context.LineTo(this.keyPoint.Point.ProjectAsPoint(this.ReferenceSystem));
            context.Stroke();

            // Restores the caller's line width so that doubling it for active state does not carry
            // over to later drawables.
            context.LineWidth = lineWidth;
        }

        /// <summary>
        /// In selects the key frame's InControlPoint; every other type selects OutControlPoint.
        /// </summary>
        private ControlPoint GetControlPoint()
        {
            return this.Type == ControlPointType.In ?
                            this.keyPoint.InControlPoint :
                            this.keyPoint.OutControlPoint;
        }
    }
}
