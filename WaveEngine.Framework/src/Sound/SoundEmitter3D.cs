namespace WaveEngine.Framework.Sound
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Media;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// A sound that plays from the place of its entity, heard through the active
    /// <see cref="SoundListener3D"/> of the scene.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Sound")]
    public class SoundEmitter3D : Behavior
    {
        /// <summary>
        /// The transform of the emitter.
        /// </summary>
        [RequiredComponent]
        public Transform3D Transform;

        /// <summary>
        /// The emitter of the sound manager, placed at the entity.
        /// </summary>
        private SoundEmitter emitter;

        /// <summary>
        /// The sound.
        /// </summary>
        private SoundInfo sound;

        /// <summary>
        /// The playing instance.
        /// </summary>
        private SoundInstance instance;

        /// <summary>
        /// Gets or sets the content path of the sound.
        /// </summary>
        [DataMember]
        [RenderPropertyAsAsset(AssetType.Sound)]
        public string SoundPath { get; set; }

        /// <summary>
        /// Plays the sound from the entity.
        /// </summary>
        public void Play()
        {
            if (this.sound == null && !string.IsNullOrEmpty(this.SoundPath) && this.Owner != null)
            {
                this.sound = new SoundInfo(this.SoundPath);
                WaveServices.SoundPlayer.GetSceneSoundBank(this.Owner.Scene).Add(this.sound);
            }

            if (this.sound != null)
            {
                this.Stop();
                this.instance = WaveServices.SoundPlayer.Play(this.sound);
                this.Apply3D();
            }
        }

        /// <summary>
        /// Stops the sound.
        /// </summary>
        public void Stop()
        {
            if (this.instance != null)
            {
                this.instance.Stop();
                this.instance = null;
            }
        }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.emitter = new SoundEmitter();
        }

        /// <summary>
        /// Places the playing sound relative to the listener of the scene.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            this.Apply3D();
        }

        /// <summary>
        /// Places the playing sound relative to the active listener of the scene.
        /// </summary>
        private void Apply3D()
        {
            if (this.instance == null || !this.instance.IsValidInstance || this.Owner == null)
            {
                return;
            }

            SoundListener3D listener = WaveServices.SoundPlayer.GetSceneSoundListener3D(this.Owner.Scene);
            if (listener != null)
            {
                this.emitter.WorldTransform = this.Transform.WorldTransform;
                this.instance.Parent.Apply3D(this.instance, this.emitter, listener.Listener);
            }
        }
    }
}
