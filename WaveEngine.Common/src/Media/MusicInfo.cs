namespace WaveEngine.Common.Media
{
    /// <summary>
    /// A music file for the music player.
    /// </summary>
    public class MusicInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MusicInfo"/> class.
        /// </summary>
        /// <param name="path">The path of the music file.</param>
        public MusicInfo(string path)
        {
            this.Path = path;
        }

        /// <summary>
        /// Gets the path of the music file.
        /// </summary>
        public string Path { get; private set; }
    }
}
