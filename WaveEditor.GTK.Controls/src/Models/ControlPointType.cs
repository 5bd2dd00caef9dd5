namespace WaveEditor.GTK.Controls.Models
{
    /// <summary>
    /// The types of control point.
    /// </summary>
    public enum ControlPointType
    {
        /// <summary>
        /// In control point, it is the first control point of a curve (next to the start point).
        /// </summary>
        In,

        /// <summary>
        /// Out control point, it is the last control point of a curve (next to the end point).
        /// </summary>
        Out,
    }
}
