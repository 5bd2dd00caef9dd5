/*
 * Defers building the platform VideoPlayer until a member needs it, then forwards every property,
 * event accessor and method call to that one instance, which is built from the stored adapter.
 * Update and Dispose are the exceptions: they act only when the instance already exists. After
 * Dispose clears the instance, the next forwarded call builds a new player, so handlers subscribed
 * to the old one are not carried over.
 */
using System;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Media;
using WaveEngine.DirectX;

namespace WaveEngine.Adapter.Media
{
    /// <summary>
    /// Wraps VideoPlayer and creates it on first use, so nothing is allocated until a member is
    /// touched.
    /// </summary>
    public class LazyVideoPlayer : IVideoPlayer
    {
        /// <summary>
        /// Null until first access through the property, and set back to null by Dispose.
        /// </summary>
        private VideoPlayer videoPlayer;
        /// <summary>
        /// Kept only to pass to the VideoPlayer constructor; it is not checked for null here.
        /// </summary>
        private Adapter adapter;

        /// <summary>
        /// Every public member goes through this property, so reading any value or subscribing to
        /// an event creates the player.
        /// </summary>
        private VideoPlayer VideoPlayer
        {
            get
            {
                if (this.videoPlayer == null)
                {
                    this.videoPlayer = new VideoPlayer(this.adapter);
                }

                return this.videoPlayer;
            }
        }

        public bool IsLooped
        {
            get { return this.VideoPlayer.IsLooped; }
            // Setters also go through the property, so assigning a value creates the player too.
            set { this.VideoPlayer.IsLooped = value; }
        }

        public bool IsMuted
        {
            get { return this.VideoPlayer.IsMuted; }
            set { this.VideoPlayer.IsMuted = value; }
        }

        public float Volume
        {
            get { return this.VideoPlayer.Volume; }
            set { this.VideoPlayer.Volume = value; }
        }

        public TimeSpan PlayPosition
        {
            get { return this.VideoPlayer.PlayPosition; }
            set { this.VideoPlayer.PlayPosition = value; }
        }

        public IVideoInfo Video
        {
            get { return this.VideoPlayer.Video; }
        }

        public VideoState State
        {
            get { return this.VideoPlayer.State; }
        }

        public VideoTexture VideoTexture
        {
            get { return this.VideoPlayer.VideoTexture; }
        }

        public bool IsVideoSupported
        {
            get { return this.VideoPlayer.IsVideoSupported; }
        }

        public event EventHandler OnComplete
        {
            add { this.VideoPlayer.OnComplete += value; }
            // Removing a handler before any other use still builds a player just to unsubscribe
            // from it.
            remove { this.VideoPlayer.OnComplete -= value; }
        }

        public event EventHandler OnError
        {
            add { this.VideoPlayer.OnError += value; }
            remove { this.VideoPlayer.OnError -= value; }
        }

        public event EventHandler OnVideoTexture
        {
            add { this.VideoPlayer.OnVideoTexture += value; }
            remove { this.VideoPlayer.OnVideoTexture -= value; }
        }

        public LazyVideoPlayer(Adapter adapter)
        {
            this.adapter = adapter;
        }

        public void Play(IVideoInfo video)
        {
            this.VideoPlayer.Play(video);
        }

        public void Pause()
        {
            this.VideoPlayer.Pause();
        }

        public void Resume()
        {
            this.VideoPlayer.Resume();
        }

        public void Stop()
        {
            this.VideoPlayer.Stop();
        }

        public IVideoInfo VideoInfoFromPath(string path)
        {
            // Resolving a path also creates the player, because the video info comes from it.
            return this.VideoPlayer.VideoInfoFromPath(path);
        }

        public void Update(TimeSpan gameTime)
        {
            // Checks the field rather than the property so that per-frame updates never force the
            // player to be created.
            if (this.videoPlayer != null)
            {
                this.VideoPlayer.Update(gameTime);
            }
        }

        /// <summary>
        /// Implemented explicitly, so callers must cast to IDisposable to reach it.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (this.videoPlayer != null)
            {
                ((IDisposable)this.videoPlayer).Dispose();
                // Clearing the field makes a repeated Dispose do nothing, and lets later member
                // access create a new player.
                this.videoPlayer = null;
            }
        }
    }
}
