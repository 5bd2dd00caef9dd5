/*
 * Turns a Vector2 into a Cairo PointD, widening float to double.
 */
using Cairo;
using WaveEngine.Common.Math;

namespace WaveEditor.GTK.Controls.Extensions
{
    internal static class Vector2Extensions
    {
        public static Cairo.PointD AsPoint(this Vector2 vector) => new Cairo.PointD(vector.X, vector.Y);
    }
}
