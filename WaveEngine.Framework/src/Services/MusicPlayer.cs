namespace WaveEngine.Framework.Services
{
    using System;
    using WaveEngine.Common.Media;

    /// <summary>
    /// Music player service, over the music player of the platform. Music can start and stop at
    /// once, or with a volume fade: a fade in, a fade out, or a fade out of the current music
    /// and in of the next.
    /// </summary>
    public sealed class MusicPlayer : UpdatableService
    {
        /// <summary>
        /// The music player of the platform.
        /// </summary>
        private IMusicPlayer musicPlayer;

        /// <summary>
        /// The running fade, or null.
        /// </summary>
        private MusicTransition transition;

        /// <summary>
        /// Initializes a new instance of the <see cref="MusicPlayer"/> class.
        /// </summary>
        /// <param name="musicPlayer">The music player of the platform.</param>
        internal MusicPlayer(IMusicPlayer musicPlayer)
        {
            this.musicPlayer = musicPlayer;
        }

        /// <summary>
        /// Gets or sets the volume, from 0 to 1.
        /// </summary>
        public float Volume
        {
            get { return this.musicPlayer.Volume; }
            set { this.musicPlayer.Volume = value; }
        }

        /// <summary>
        /// Plays a music at once.
        /// </summary>
        /// <param name="music">The music.</param>
        public void Play(MusicInfo music)
        {
            this.transition = null;
            this.musicPlayer.Play(music);
        }

        /// <summary>
        /// Plays a music with a fade: the current music fades out in the given time and the new
        /// one fades in in the same time; with no music playing, the new one only fades in.
        /// </summary>
        /// <param name="music">The music.</param>
        /// <param name="transitionLength">The length of each fade.</param>
        public void Play(MusicInfo music, TimeSpan transitionLength)
        {
            if (this.musicPlayer.State == MusicState.Playing)
            {
                this.transition = new MusicTransitionFadeOutIn(this, transitionLength, () => this.musicPlayer.Play(music));
            }
            else
            {
                this.transition = new MusicTransitionFadeIn(this, transitionLength, () => this.musicPlayer.Play(music));
            }
        }

        /// <summary>
        /// Stops the music at once.
        /// </summary>
        public void Stop()
        {
            this.transition = null;
            this.musicPlayer.Stop();
        }

        /// <summary>
        /// Fades the music out and stops it; the volume is then set back to its level before the
        /// fade.
        /// </summary>
        /// <param name="transitionLength">The length of the fade.</param>
        public void Stop(TimeSpan transitionLength)
        {
            float volume = this.Volume;
            this.transition = new MusicTransitionFadeOut(
                this,
                transitionLength,
                () =>
                {
                    this.musicPlayer.Stop();
                    this.Volume = volume;
                });
        }

        /// <summary>
        /// Pauses the music.
        /// </summary>
        public void Pause()
        {
            this.musicPlayer.Pause();
        }

        /// <summary>
        /// Resumes the paused music.
        /// </summary>
        public void Resume()
        {
            this.musicPlayer.Resume();
        }

        /// <summary>
        /// Advances the running fade.
        /// </summary>
        /// <param name="gameTime">The elapsed time.</param>
        public override void Update(TimeSpan gameTime)
        {
            if (this.transition != null)
            {
                this.transition.BaseUpdate(gameTime);
                if (this.transition.IsCompleted())
                {
                    this.transition = null;
                }
            }
        }
    }
}
