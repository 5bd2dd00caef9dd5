namespace WaveEngine.Framework.Services
{
    using System;
    using System.Linq;
    using WaveEngine.Common;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Media;

    /// <summary>
    /// VideoPlayer Class.
    /// </summary>
    public sealed class VideoPlayer : UpdatableService
    {
        /// <summary>
        /// The internal video player attribute.
        /// </summary>
        private IVideoPlayer internalVideoPlayer;

        /// <summary>
        /// The video attribute.
        /// </summary>
        private VideoInfo video;

        /// <summary>
        /// Gets or sets whether the media content plays repeatedly.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is looped; otherwise, <c>false</c>.
        /// </value>
        public bool IsLooped
        {
            // Like all other members that reach the platform player, this throws
            // InvalidOperationException when video is unsupported. The exceptions are
            // IsVideoSupported, Update and the events.
            get
            {
                this.CheckInternalVideoPlayer();

                return this.internalVideoPlayer.IsLooped;
            }

            set
            {
                this.CheckInternalVideoPlayer();

                this.internalVideoPlayer.IsLooped = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is muted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is muted; otherwise, <c>false</c>.
        /// </value>
        public bool IsMuted
        {
            get
            {
                this.CheckInternalVideoPlayer();

                return this.internalVideoPlayer.IsMuted;
            }

            set
            {
                this.CheckInternalVideoPlayer();

                this.internalVideoPlayer.IsMuted = value;
            }
        }

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>
        /// The volume.
        /// </value>
        public float Volume
        {
            get
            {
                this.CheckInternalVideoPlayer();

                return this.internalVideoPlayer.Volume;
            }

            set
            {
                this.CheckInternalVideoPlayer();

                this.internalVideoPlayer.Volume = value;
            }
        }

        /// <summary>
        /// Gets or sets the position of the video player.
        /// </summary>
        /// <value>
        /// The position of the video player.
        /// </value>
        public TimeSpan PlayPosition
        {
            get
            {
                this.CheckInternalVideoPlayer();

                return this.internalVideoPlayer.PlayPosition;
            }

            set
            {
                this.CheckInternalVideoPlayer();

                this.internalVideoPlayer.PlayPosition = value;
            }
        }

        /// <summary>
        /// Gets the video that is currently playing on the VideoPlayer instance.
        /// </summary>
        /// <value>
        /// The video that is currently playing on the VideoPlayer instance.
        /// </value>
        public VideoInfo Video
        {
            get
            {
                this.CheckInternalVideoPlayer();

                // Reports the last video passed to Play. It throws if the platform player is now
                // on a different path. A platform player with no video passes the check.
                if (this.video != null)
                {
                    if (this.internalVideoPlayer.Video != null && this.video.Path != this.internalVideoPlayer.Video.Path)
                    {
                        throw new Exception("Internal video instance is not the same");
                    }
                }

                return this.video;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the VideoPlayer is currently paused, playing or stopped.
        /// </summary>
        /// <value>
        /// The current MediaState of the VideoPlayer.
        /// </value>
        public VideoState State
        {
            get
            {
                this.CheckInternalVideoPlayer();

                return this.internalVideoPlayer.State;
            }
        }

        /// <summary>
        /// Gets a texture representing the current frame being displayed by the VideoPlayer. If no video is playing, this property will return null.
        /// </summary>
        /// <value>
        /// The current frame video. Returns null if no video is playing.
        /// </value>
        public VideoTexture VideoTexture
        {
            get
            {
                this.CheckInternalVideoPlayer();

                return this.internalVideoPlayer.VideoTexture;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is video supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is video supported; otherwise, <c>false</c>.
        /// </value>
        public bool IsVideoSupported
        {
            get
            {
                // A null platform player counts as unsupported. This is the only check that guards
                // every other member.
                return this.internalVideoPlayer != null && this.internalVideoPlayer.IsVideoSupported;
            }
        }

        /// <summary>
        /// Called when the video is complete.
        /// </summary>
        public event EventHandler OnComplete
        {
            add
            {
                // The events forward straight to the platform player without the support check, so
                // subscribing with a null player throws NullReferenceException.
                this.internalVideoPlayer.OnComplete += value;
            }

            remove
            {
                this.internalVideoPlayer.OnComplete -= value;
            }
        }

        /// <summary>
        /// Called when an error has occurred.
        /// </summary>
        public event EventHandler OnError
        {
            add
            {
                this.internalVideoPlayer.OnError += value;
            }

            remove
            {
                this.internalVideoPlayer.OnError -= value;
            }
        }

        /// <summary>
        /// Called when a new frame is available.
        /// </summary>
        public event EventHandler OnVideoTexture
        {
            add
            {
                this.internalVideoPlayer.OnVideoTexture += value;
            }

            remove
            {
                this.internalVideoPlayer.OnVideoTexture -= value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoPlayer" /> class.
        /// </summary>
        /// <param name="videoPlayer">The video player.</param>
        public VideoPlayer(IVideoPlayer videoPlayer)
        {
            // null is accepted here. The service then reports that video is unsupported instead of
            // failing at construction.
            this.internalVideoPlayer = videoPlayer;
        }

        /// <summary>
        /// Initializes the service.
        /// </summary>
        protected override void Initialize()
        {
        }

        /// <summary>
        /// Terminates the service.
        /// </summary>
        protected override void Terminate()
        {
        }

        #region Public Methods
        /// <summary>
        /// Plays the specified video.
        /// </summary>
        /// <param name="video">The video</param>
        /// <exception cref="ArgumentNullException"> The video is null.</exception>
        public void Play(VideoInfo video)
        {
            this.CheckInternalVideoPlayer();

            if (video == null)
            {
                throw new ArgumentNullException("video");
            }

            // Stored before the platform Play call. If that call throws, Video still reports the
            // new video.
            this.video = video;
            this.internalVideoPlayer.Play(video.InternalVideoInfo);
        }

        /// <summary>
        /// Pause this instance.
        /// </summary>
        public void Pause()
        {
            this.CheckInternalVideoPlayer();

            this.internalVideoPlayer.Pause();
        }

        /// <summary>
        /// Resume playback of paused media clip.
        /// </summary>
        public void Resume()
        {
            this.CheckInternalVideoPlayer();

            this.internalVideoPlayer.Resume();
        }

        /// <summary>
        /// Stop playback of the current media clip.
        /// </summary>
        public void Stop()
        {
            this.CheckInternalVideoPlayer();

            this.internalVideoPlayer.Stop();
        }

        /// <summary>
        /// Loads a video info from the specified path.
        /// </summary>
        /// <param name="path">Video path.</param>
        /// <returns>Video info instance.</returns>
        public VideoInfo VideoInfoFromPath(string path)
        {
            this.CheckInternalVideoPlayer();

            // The path is passed through without its own null or empty check.
            IVideoInfo internalVideoInfo = this.internalVideoPlayer.VideoInfoFromPath(path);

            return new VideoInfo(internalVideoInfo);
        }

        /// <summary>
        /// Updates the specified game time.
        /// </summary>
        /// <param name="gameTime">GameTime instance.</param>
        public override void Update(TimeSpan gameTime)
        {
            // When video is unsupported, Update does nothing instead of throwing, so the service
            // can stay registered on every platform.
            if (this.IsVideoSupported)
            {
                this.internalVideoPlayer.Update(gameTime);
            }
        }
        #endregion

        /// <summary>
        /// Docheck the internal video player when the framework uses it.
        /// </summary>
        /// <exception cref="InvalidOperationException">VideoPlayer is not supported
        /// </exception>
        private void CheckInternalVideoPlayer()
        {
            if (!this.IsVideoSupported)
            {
                throw new InvalidOperationException("VideoPlayer is not supported");
            }
        }
    }
}
