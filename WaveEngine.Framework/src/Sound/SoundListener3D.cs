namespace WaveEngine.Framework.Sound
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Media;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// The ear of a scene for the 3D sounds: the first active listener of a scene is the one
    /// the <see cref="SoundEmitter3D"/> components play to.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Sound")]
    public class SoundListener3D : Behavior
    {
        /// <summary>
        /// The transform of the listener.
        /// </summary>
        [RequiredComponent]
        public Transform3D Transform;

        /// <summary>
        /// Gets the listener of the sound manager, placed at the entity.
        /// </summary>
        internal SoundListener Listener { get; private set; }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Listener = new SoundListener();
        }

        /// <summary>
        /// Registers the listener with the sound player.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.Listener.WorldTransform = this.Transform.WorldTransform;
            WaveServices.SoundPlayer.RegisterListener3D(this);
        }

        /// <summary>
        /// Unregisters the listener.
        /// </summary>
        protected internal override void DeleteDependencies()
        {
            if (this.isInitialized && this.Owner != null && this.Owner.Scene != null)
            {
                WaveServices.SoundPlayer.UnregisterListener3D(this);
            }

            base.DeleteDependencies();
        }

        /// <summary>
        /// Moves the listener to the entity.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            this.Listener.WorldTransform = this.Transform.WorldTransform;
        }
    }
}
