namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// In-place animation modes.
    /// </summary>
    public enum AnimationInPlaceMode
    {
        /// <summary>
        /// No in-place adjustment.
        /// </summary>
        None,

        /// <summary>
        /// Centers only the position.
        /// </summary>
        CenterOnlyPosition,

        /// <summary>
        /// Centers only the rotation.
        /// </summary>
        CenterOnlyRotation,

        /// <summary>
        /// Centers position and rotation.
        /// </summary>
        Center,
    }
}
