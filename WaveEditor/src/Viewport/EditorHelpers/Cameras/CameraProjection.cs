namespace WaveEditor.Viewport.EditorHelpers.Cameras
{
    /// <summary>
    /// Projection mode for editor viewport cameras; Perpective and Orthogonal keep their spelling.
    /// </summary>
    public enum CameraProjection
    {
        /// <summary>
        /// The perpective projecion
        /// </summary>
        Perpective,

        /// <summary>
        /// The orthogonal projection
        /// </summary>
        Orthogonal
    }
}
