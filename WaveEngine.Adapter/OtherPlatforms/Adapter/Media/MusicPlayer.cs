/*
 * Plays one music track at a time through a WPF MediaPlayer, keeping its own State, Volume and
 * repeat flag alongside the player. Play opens a path relative to the running executable's folder,
 * and the MediaEnded handler either marks the music stopped or rewinds and replays it when
 * IsRepeat is set.
 */
using System;
using System.IO;
using WaveEngine.Common.Media;
using System.Windows.Media;
using System.Diagnostics;

namespace WaveEngine.Adapter.Media
{
    public class MusicPlayer : IMusicPlayer
    {
        private MediaPlayer player;
        private float volume;

        public MusicState State { get; private set; }

        public bool IsMuted
        {
            get
            {
                // With no player the music counts as muted, and setting IsMuted is ignored.
                return this.player == null || this.player.IsMuted;
            }

            set
            {
                if (this.player != null)
                {
                    this.player.IsMuted = value;
                }
            }
        }

        public bool IsRepeat { get; set; }

        public float Volume
        {
            get
            {
                return this.volume;
            }

            set
            {
                // Only a changed value is stored and passed on to the player.
                if (this.volume != value)
                {
                    this.volume = value;

                    if (this.player != null)
                    {
                        this.player.Volume = this.volume;
                    }
                }
            }
        }

        public bool MusicEnabled
        {
            get
            {
                // Music is always reported as enabled, and the setter discards its value.
                return true;
            }

            set
            {
            }
        }

        public MusicPlayer()
        {
            // Initialize the players to avoid the errors
            this.player = new MediaPlayer();
            // The field takes the player's own starting volume, so Volume reports what plays and
            // a later change to zero reaches the player.
            this.volume = (float)this.player.Volume;

            this.State = MusicState.Stopped;
            this.IsRepeat = false;

            // Removing the handler before adding it keeps exactly one MediaEnded subscription.
            this.player.MediaEnded -= this.PlayerMediaEnded;
            this.player.MediaEnded += this.PlayerMediaEnded;
        }

        public void Play(MusicInfo music)
        {
            // An executable in C:\Game and a music path Content\song.mp3, for example, give
            // C:\Game\Content\song.mp3.
            var currentProcessPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\";
            this.player.Open(new Uri(currentProcessPath + music.Path));
            this.player.Play();

            this.State = MusicState.Playing;
        }

        public void Stop()
        {
            this.player.Stop();
            this.State = MusicState.Stopped;
        }

        public void Resume()
        {
            this.player.Play();
            this.State = MusicState.Playing;
        }

        public void Pause()
        {
            this.player.Pause();
            this.State = MusicState.Paused;
        }

        public void Dispose()
        {
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }

        private void PlayerMediaEnded(object sender, EventArgs e)
        {
            if (!this.IsRepeat)
            {
                this.State = MusicState.Stopped;
            }
            else
            {
                // On repeat, State stays Playing while the track is rewound to its start and
                // played again.
                this.player.Position = TimeSpan.Zero;
                this.player.Play();
            }
        }
    }
}
