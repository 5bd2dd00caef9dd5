namespace WaveEditor.Exporter.Utils
{
    /// <summary>
    /// Hinting type for fonts.
    /// </summary>
    public enum FontHinter
    {
        /// <summary>
        /// Do not apply hinting to glyphs.
        /// </summary>
        Disable = -1,

        /// <summary>
        /// Native hinting available within the font.
        /// </summary>
        Native = 0,

        /// <summary>
        /// Force an autohint pass for measurement will be used
        /// especially useful with fonts that are not natively hinted.
        /// </summary>
        AutoHinter = 1
    }
}
