namespace WaveEditor.GTK.Controls
{
    /// <summary>
    /// Selection mode used in diagram.
    /// </summary>
    public enum SelectionMode
    {
        /// <summary>
        /// Only one element selectable.
        /// </summary>
        Single,

        /// <summary>
        /// All possible elements selectable.
        /// </summary>
        Multiple,
    }
}
