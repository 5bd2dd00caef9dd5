/*
 * Rectangle helpers for inclusive point containment, Gdk-to-Cairo conversion and the offset
 * between rectangle corners.
 */
using WaveEditor.GTK.Controls.Models;

namespace WaveEditor.GTK.Controls.Extensions
{
    using WaveEngine.Common.Math;

    public static class RectangleExtensions
    {
        /// <summary>
        /// All four edges are inclusive: a point at X + Width or Y + Height still counts as inside.
        /// </summary>
        public static bool Contains(this Cairo.Rectangle rectangle, Cairo.Point point) =>
            rectangle.X <= point.X &&
            rectangle.X + rectangle.Width >= point.X &&
            rectangle.Y <= point.Y &&
            rectangle.Y + rectangle.Height >= point.Y;

        public static Cairo.Rectangle ToCairoRectangle(this Gdk.Rectangle rectangle) => new Cairo.Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

        /// <summary>
        /// Only the top-left corners are compared; width and height are ignored.
        /// </summary>
        internal static Vector2 GetVectorTo(this Cairo.Rectangle origin, Cairo.Rectangle destination)
        {
            var originCorner = new Cairo.PointD(origin.X, origin.Y);
            var destinationCorner = new Cairo.PointD(destination.X, destination.Y);

            return originCorner.GetVectorTo(destinationCorner);
        }
    }
}
