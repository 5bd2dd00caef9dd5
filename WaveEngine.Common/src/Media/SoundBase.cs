namespace WaveEngine.Common.Media
{
    /// <summary>
    /// A sound as the sound manager uploads it: the wave file bytes and their format.
    /// </summary>
    public class SoundBase
    {
        /// <summary>
        /// Gets or sets the path the sound was loaded from or recorded to.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the samples per second.
        /// </summary>
        public int SampleRate { get; set; }

        /// <summary>
        /// Gets or sets the bits per sample.
        /// </summary>
        public int BitsPerSample { get; set; }

        /// <summary>
        /// Gets or sets the number of channels.
        /// </summary>
        public int Channels { get; set; }

        /// <summary>
        /// Gets or sets the wave file bytes, header included.
        /// </summary>
        public byte[] PCMData { get; set; }

        /// <summary>
        /// Gets or sets the handle the sound manager gave the sound when it was uploaded.
        /// </summary>
        public uint SoundHandle { get; set; }
    }
}
