namespace WaveEditor.GTK.Controls.Models.Curves
{
    /// <summary>
    /// Represents the control point behaviour mode.
    /// </summary>
    public enum HandleMode
    {
        /// <summary>
        /// More tangent coincidence, more mode is relaxed.
        /// </summary>
        Mirrored,
    }
}
