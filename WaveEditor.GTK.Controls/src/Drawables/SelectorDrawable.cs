/*
 * A draggable edge handle 8 pixels wide, drawn entirely to the left of Position.X for Left and to
 * the right for Right. Its upper half is a filled rectangle. Its lower half is a right triangle
 * whose vertical edge lies on Position.X and which tapers to the outer side. Hovering changes the
 * fill to reddish and sets a left or right arrow cursor; leaving restores the default cursor.
 */
using Cairo;
using Gdk;
using Rectangle = Cairo.Rectangle;

namespace WaveEditor.GTK.Controls.Drawables
{
    public class SelectorDrawable : DrawableObject
    {
        private const int DefaultWidth = 8;

        /// <summary>
        /// A height of -1 means the height is taken from ContainerArea at draw time.
        /// </summary>
        public SelectorDrawable() => this.Size = new Gdk.Size(DefaultWidth, -1);

        public SelectorPosition SelectorSide { get; set; }

        public override void Draw(Cairo.Context context)
        {
            // Example: with Position.X 100 the box spans 92 to 100 for Left and 100 to 108 for
            // Right.
            this.ObjectArea = new Rectangle(
                this.SelectorSide == SelectorPosition.Left ? this.Position.X - this.Size.Width : this.Position.X,
                this.Position.Y,
                this.Size.Width,
                this.Size.Height != -1 ? this.Size.Height : this.ContainerArea.Height);

            if (this.State == DrawableState.Dragging || this.State == DrawableState.Hovered)
            {
                context.SetSourceRGBA(1, 0.5, 0.5, 0.8);
            }
            else
            {
                context.SetSourceRGBA(0.5, 0.5, 0.5, 0.8);
            }

            // The fill colour chosen above applies to both the rectangle and the triangle.
            context.Rectangle(this.ObjectArea.X, this.ObjectArea.Y, this.ObjectArea.Width, this.ObjectArea.Height / 2);
            context.Fill();

            if (this.SelectorSide == SelectorPosition.Left)
            {
                // Left side: from (Position.X, middle) to the outer left corner, then down to
                // (Position.X, bottom), so the slanted edge faces outward.
                context.MoveTo(this.ObjectArea.X + this.ObjectArea.Width, (this.ObjectArea.Height / 2) + this.ObjectArea.Y);
                context.LineTo(this.ObjectArea.X, (this.ObjectArea.Height / 2) + this.ObjectArea.Y);
                context.LineTo(this.ObjectArea.X + this.ObjectArea.Width, this.ObjectArea.Height + this.ObjectArea.Y);
            }
            else
            {
                context.MoveTo(this.ObjectArea.X, (this.ObjectArea.Height / 2) + this.ObjectArea.Y);
                context.LineTo(this.ObjectArea.X + this.ObjectArea.Width, (this.ObjectArea.Height / 2) + this.ObjectArea.Y);
                context.LineTo(this.ObjectArea.X, this.ObjectArea.Height + this.ObjectArea.Y);
            }

            // ClosePath adds the third edge of the triangle before it is filled.
            context.ClosePath();
            context.Fill();
        }

        protected override void Hovered(Gdk.EventMotion @event)
        {
            base.Hovered(@event);

            this.SetCursor(
                this.SelectorSide == SelectorPosition.Left ?
                    CursorType.SbLeftArrow :
                    CursorType.SbRightArrow);
        }

        protected override void MouseLeaving(Gdk.EventMotion @event)
        {
            base.MouseLeaving(@event);

            this.SetCursor(null);
        }

        public enum SelectorPosition
        { Left, Right, }
    }
}
