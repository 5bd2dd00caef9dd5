namespace WaveEngine.Framework.Sound
{
    using System;
    using System.IO;
    using WaveEngine.Common;
    using WaveEngine.Common.Media;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// A sound loaded into the sound manager of the platform: the exported sound asset, or a
    /// recording of the microphone.
    /// </summary>
    public class SoundEffect : SoundBase, ILoadable<SoundPlayer>
    {
        /// <summary>
        /// The sound player whose manager holds the sound.
        /// </summary>
        private SoundPlayer soundPlayer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SoundEffect"/> class, to be loaded from
        /// an exported sound asset.
        /// </summary>
        public SoundEffect()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoundEffect"/> class over a sound that
        /// the platform already holds.
        /// </summary>
        /// <param name="soundPlayer">The sound player.</param>
        /// <param name="soundHandle">The handle of the sound in the platform.</param>
        public SoundEffect(SoundPlayer soundPlayer, uint soundHandle)
        {
            this.soundPlayer = soundPlayer;
            this.SoundHandle = soundHandle;
        }

        /// <summary>
        /// Gets the version of the exported sound files this class reads.
        /// </summary>
        public Version ReaderVersion
        {
            get { return new Version(1, 0, 0, 0); }
        }

        /// <summary>
        /// Gets or sets the content path of the asset.
        /// </summary>
        public string AssetPath { get; set; }

        /// <summary>
        /// Reads an exported sound: sample rate, bits per sample, channels, the size of the wave
        /// file and the wave file, which is handed to the sound manager.
        /// </summary>
        /// <param name="device">The sound player.</param>
        /// <param name="stream">The stream of the asset.</param>
        public void Load(SoundPlayer device, Stream stream)
        {
            this.soundPlayer = device;

            using (BinaryReader reader = new BinaryReader(stream))
            {
                this.SampleRate = reader.ReadInt32();
                this.BitsPerSample = reader.ReadInt32();
                this.Channels = reader.ReadInt32();
                int size = reader.ReadInt32();
                this.PCMData = reader.ReadBytes(size);
            }

            this.Path = this.AssetPath;
            this.soundPlayer.Sounds.UploadSound(this);
        }

        /// <summary>
        /// Removes the sound from the sound manager.
        /// </summary>
        public void Unload()
        {
            if (this.soundPlayer != null)
            {
                this.soundPlayer.Sounds.DestroySound(this);
                this.soundPlayer = null;
            }
        }
    }
}
