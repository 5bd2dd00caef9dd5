namespace WaveEngine.Framework.Sound
{
    /// <summary>
    /// A sound that can be played: its path, the loaded sound, and the bank that holds it.
    /// </summary>
    public class SoundInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoundInfo"/> class.
        /// </summary>
        /// <param name="path">The content path of the sound.</param>
        public SoundInfo(string path)
        {
            this.Path = path;
        }

        /// <summary>
        /// Gets the content path of the sound.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Gets or sets the loaded sound.
        /// </summary>
        public SoundEffect SoundEffect { get; set; }

        /// <summary>
        /// Gets the id of the bank that holds the sound; the sound player plays the sound only
        /// through that bank.
        /// </summary>
        public int BankId { get; internal set; }
    }
}
