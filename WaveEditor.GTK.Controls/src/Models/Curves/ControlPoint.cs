/*
 * Position of one Bezier handle, with text output for inspection.
 */
using WaveEditor.GTK.Controls.Extensions;

namespace WaveEditor.GTK.Controls.Models.Curves
{
    public class ControlPoint
    {
        public Cairo.PointD Point { get; set; }

        public override string ToString() => $"Point: {Point.AsString()}";
    }
}
