namespace WaveEditor.GTK.Controls.Drawables.Curves
{
    using Cairo;
    using Models;
    using Models.Curves;
    using WaveEditor.GTK.Controls.Extensions;

    /// <summary>
    /// The drawable of a key frame.
    /// </summary>
    internal class KeyFrameDrawable : DrawableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KeyFrameDrawable" /> class.
        /// </summary>
        /// <param name="keyPoint">The keyframe to draw.</param>
        public KeyFrameDrawable(KeyPoint keyPoint)
        {
            this.KeyPoint = keyPoint;
            // Smaller than the 10x10 control point handle so the two stay visually distinct.
            this.Size = new Gdk.Size(6, 6);
        }

        /// <summary>
        /// Gets or sets the default color used to draw.
        /// </summary>
        public Cairo.Color Color { get; set; }

        /// <summary>
        /// Gets or sets the color used when the keyframe is active (hovered, pressed or dragging) used to draw.
        /// </summary>
        public Cairo.Color ActiveColor { get; set; }

        /// <summary>
        /// Gets or sets the reference system used to draw.
        /// </summary>
        public ReferenceSystem2 ReferenceSystem { get; internal set; }

        /// <summary>
        /// Gets the keyframe drawed.
        /// </summary>
        public KeyPoint KeyPoint { get; private set; }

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

            // Position and hit area are recomputed on every draw from the key point's projection.
            this.Position = this.KeyPoint.Point.ProjectAsPoint(this.ReferenceSystem);
            // Centred square hit box; with size 6 it reaches 3 pixels from the point.
            this.ObjectArea = new Rectangle(Position.X - this.Size.Width / 2, Position.Y - this.Size.Height / 2, Size.Width, Size.Height);

            if (this.State != DrawableState.None)
            {
                context.SetSourceColor(this.ActiveColor);
            }
            else
            {
                context.SetSourceColor(this.Color);
            }

            var position = this.KeyPoint.Point.ProjectAsPoint(this.ReferenceSystem);
            var lineWidth = context.LineWidth;

            if (State != DrawableState.None)
            {
                context.LineWidth = context.LineWidth * 2;
            }

            // While dragging, an unfilled ring with radius Width / 1.5 (4 for width 6) replaces
            // the filled dot of radius 3.
            if (this.State == DrawableState.Dragging)
            {
                context.Arc(position.X, position.Y, this.Size.Width / 1.5, 0, 2 * System.Math.PI);
            }
            else
            {
                context.Arc(position.X, position.Y, this.Size.Width / 2, 0, 2 * System.Math.PI);
                // Fill clears the path, so the following Stroke outlines only the dragging ring.
                context.Fill();
            }

            context.Stroke();

            // Restores the caller's line width after it was doubled for active state.
            context.LineWidth = lineWidth;
        }
    }
}
