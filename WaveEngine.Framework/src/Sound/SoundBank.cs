namespace WaveEngine.Framework.Sound
{
    using System;
    using System.Collections.Generic;
    using WaveEngine.Common.Media;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// A group of sounds, registered with the <see cref="SoundPlayer"/>, that loads its sounds
    /// and creates their instances. A scene bank loads into the assets of its scene, and the
    /// player pauses, resumes and stops its sounds with the scene.
    /// </summary>
    public class SoundBank : IDisposable
    {
        /// <summary>
        /// The last bank id given.
        /// </summary>
        private static int lastBankId;

        /// <summary>
        /// The container the sounds are loaded into; null for the global container.
        /// </summary>
        private AssetsContainer assets;

        /// <summary>
        /// The sounds of the bank.
        /// </summary>
        private List<SoundInfo> sounds;

        /// <summary>
        /// Initializes a new instance of the <see cref="SoundBank"/> class, not bound to a scene;
        /// its sounds load into the global assets.
        /// </summary>
        public SoundBank()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoundBank"/> class for a scene.
        /// </summary>
        /// <param name="scene">The scene.</param>
        /// <param name="assets">The assets the sounds load into.</param>
        public SoundBank(Scene scene, AssetsContainer assets)
        {
            this.BankId = ++lastBankId;
            this.Scene = scene;
            this.assets = assets;
            this.sounds = new List<SoundInfo>();
        }

        /// <summary>
        /// Occurs when the bank is disposed; the sound player then forgets it.
        /// </summary>
        public event EventHandler OnDestroy;

        /// <summary>
        /// Gets the bank id.
        /// </summary>
        public int BankId { get; private set; }

        /// <summary>
        /// Gets the scene of the bank, or null.
        /// </summary>
        public Scene Scene { get; private set; }

        /// <summary>
        /// Gets or sets the number of instances of the bank's sounds that are playing. The bank
        /// counts the instances it creates; the sound player counts down those that stop.
        /// </summary>
        public int SoundCount { get; set; }

        /// <summary>
        /// Loads a sound and adds it to the bank.
        /// </summary>
        /// <param name="sound">The sound.</param>
        public void Add(SoundInfo sound)
        {
            if (sound == null)
            {
                throw new ArgumentNullException("sound");
            }

            AssetsContainer container = this.assets ?? WaveServices.Assets.Global;
            sound.SoundEffect = container.LoadAsset<SoundEffect>(sound.Path);
            this.AddWithouthLoad(sound);
        }

        /// <summary>
        /// Adds a sound whose <see cref="SoundInfo.SoundEffect"/> is already loaded.
        /// </summary>
        /// <param name="sound">The sound.</param>
        public void AddWithouthLoad(SoundInfo sound)
        {
            if (sound == null)
            {
                throw new ArgumentNullException("sound");
            }

            sound.BankId = this.BankId;
            if (!this.sounds.Contains(sound))
            {
                this.sounds.Add(sound);
            }
        }

        /// <summary>
        /// Creates an instance of a sound of the bank, to be played.
        /// </summary>
        /// <param name="sound">The sound.</param>
        /// <returns>The instance, or null if the sound is not loaded in this bank.</returns>
        public SoundInstance CreateSoundInstance(SoundInfo sound)
        {
            if (sound == null || sound.SoundEffect == null || !this.sounds.Contains(sound))
            {
                return null;
            }

            SoundInstance instance = WaveServices.SoundPlayer.Sounds.CreateInstance(sound.SoundEffect);
            if (instance != null)
            {
                instance.BankId = this.BankId;
                this.SoundCount++;
            }

            return instance;
        }

        /// <summary>
        /// Forgets the sounds and tells the sound player that the bank is gone.
        /// </summary>
        public void Dispose()
        {
            this.sounds.Clear();
            this.OnDestroy?.Invoke(this, EventArgs.Empty);
        }
    }
}
