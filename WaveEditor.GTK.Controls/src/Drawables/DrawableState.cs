namespace WaveEditor.GTK.Controls.Drawables
{
    /// <summary>
    /// Represents the state of a drawable.
    /// </summary>
    public enum DrawableState
    {
        /// <summary>
        /// The object is normal.
        /// </summary>
        None,

        /// <summary>
        /// The object is pressed.
        /// </summary>
        Pressed,

        /// <summary>
        /// The object is hovered by the mouse pointer.
        /// </summary>
        Hovered,

        /// <summary>
        /// The object has a drag and drop operation in specified location, so the object is in drag state.
        /// </summary>
        Dragging,
    }
}
