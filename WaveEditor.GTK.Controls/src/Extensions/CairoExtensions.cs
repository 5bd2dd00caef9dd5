/*
 * Small helpers that move Gdk colours onto Cairo colours and draw line segments from points or
 * vectors on a Cairo context.
 */
namespace WaveEditor.GTK.Controls.Extensions
{
    using Gdk;
    using WaveEngine.Common.Math;
    using static Gdk.Key;

    public static class CairoExtensions
    {
        public static void SetSourceColor(this Cairo.Context context, Cairo.Color color)
        {
            context.SetSourceRGBA(color.R, color.G, color.B, color.A);
        }

        /// <summary>
        /// Gdk channels run from 0 to 65535, so dividing maps them into Cairo's 0 to 1 range; 32768
        /// gives about 0.5.
        /// </summary>
        public static Cairo.Color ToCairoColor(this Gdk.Color color) => new Cairo.Color(color.Red / 65535d, color.Green / 65535d, color.Blue / 65535d);

        /// <summary>
        /// Cairo.Color is a struct, so only the returned copy gets the new alpha; the caller's
        /// value is unchanged.
        /// </summary>
        public static Cairo.Color WithAlpha(this Cairo.Color color, double alpha)
        {
            color.A = alpha;

            return color;
        }

        /// <summary>
        /// Only the path is built here; the caller still has to Stroke it.
        /// </summary>
        internal static void LineFromTo(this Cairo.Context context, Cairo.PointD start, Cairo.PointD end)
        {
            context.MoveTo(start);
            context.LineTo(end.X, end.Y);
        }

        /// <summary>
        /// The vector is an offset from point, not an absolute end position.
        /// </summary>
        internal static void LineFromTo(this Cairo.Context context, Cairo.PointD point, Vector2 vector)
        {
            context.MoveTo(point);
            context.LineTo(point.X + vector.X, point.Y + vector.Y);
        }
    }
}
