namespace WaveEditor.Exporter.Utils
{
    /// <summary>
    /// Layout control for exported fonts
    /// </summary>
    public enum FontOrigin
    {
        /// <summary>
        /// Specifies y coordinate origin as the top most position a character.
        /// </summary>
        UpperEnd = 0,

        /// <summary>
        /// Specifies y coordinate 0 to be the base line of all characters.
        /// </summary>
        BaseLine = 1
    }
}
