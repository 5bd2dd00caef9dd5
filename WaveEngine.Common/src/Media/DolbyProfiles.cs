namespace WaveEngine.Common.Media
{
    /// <summary>
    /// Dolby sound profiles.
    /// </summary>
    public enum DolbyProfiles
    {
        /// <summary>
        /// Values are implicit, starting at zero, so reordering members changes stored numbers.
        /// </summary>
        GAME,

        MOVIE,

        MUSIC,

        VOICE
    }
}
