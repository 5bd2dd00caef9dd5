/*
 * Draws a small pin-shaped marker centred horizontally on Position.X with its top at Position.Y.
 * The upper half is a filled rectangle and the lower half a triangle pointing down, both outlined
 * in black. The fill is reddish while hovered or dragged and light grey otherwise. ObjectArea is
 * recomputed on every draw, so the base class's hit test uses the box from the last paint.
 */
using Cairo;
using Gdk;
using WaveEditor.GTK.Controls.Extensions;
using WaveEngine.Common.Math;
using Rectangle = Cairo.Rectangle;

namespace WaveEditor.GTK.Controls.Drawables
{
    public class BulletPickerDrawable : DrawableObject
    {
        private const int DefaultHeight = 12;
        private const int DefaultWidth = 8;

        /// <summary>
        /// The default box is 8 wide and 12 tall, so the rectangle takes the top 6 pixels and the
        /// triangle the bottom 6.
        /// </summary>
        public BulletPickerDrawable() => this.Size = new Gdk.Size(DefaultWidth, DefaultHeight);

        public override void Draw(Cairo.Context context)
        {
            // Integer division halves the width, so with width 8 the box spans Position.X - 4 to
            // Position.X + 4. Until the first Draw, ObjectArea is the default rectangle.
            this.ObjectArea = new Rectangle(
                this.Position.X - (this.Size.Width / 2),
                this.Position.Y,
                this.Size.Width,
                this.Size.Height);

            Cairo.Color strokeColor;
            if (this.State == DrawableState.Dragging || this.State == DrawableState.Hovered)
            {
                strokeColor = new Cairo.Color(1.0, 0.5, 0.5, 0.8);
            }
            else
            {
                strokeColor = new Cairo.Color(0.8, 0.8, 0.8);
            }

            context.SetSourceColor(strokeColor);
            context.Rectangle(this.Position.X - (this.Size.Width / 2), this.Position.Y, this.Size.Width, this.Size.Height / 2);
            // FillPreserve keeps the path after filling, so the following Stroke outlines exactly
            // the shape just filled.
            context.FillPreserve();
            context.SetSourceRGB(0, 0, 0);
            context.Stroke();

            context.SetSourceColor(strokeColor);
            context.MoveTo(this.Position.X - (this.Size.Width / 2), this.Position.Y + (this.Size.Height / 2));
            // The triangle's tip sits at Position.X on the bottom edge of the box; the fill closes
            // the open path implicitly.
            context.LineTo(this.Position.X, this.Position.Y + this.Size.Height);
            context.LineTo(this.Position.X + (this.Size.Width / 2), this.Position.Y + (this.Size.Height / 2));
            context.FillPreserve();
            context.SetSourceRGB(0, 0, 0);
            context.Stroke();
        }
    }
}
