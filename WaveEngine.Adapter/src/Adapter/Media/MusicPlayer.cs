using System;
using System.IO;
using WaveEngine.Common.Media;
using WaveEngine.OpenGL;

namespace WaveEngine.Adapter.Media
{
    /// <summary>
    /// Background music through OpenAL: a WAV file beside the program is loaded whole into a
    /// sound of its own and played on one instance, looped while <see cref="IsRepeat"/> is set.
    /// Files that are not RIFF WAVE are not played.
    /// </summary>
    public class MusicPlayer : IMusicPlayer
    {
        private SoundManager soundManager;

        private SoundBase sound;

        private SoundInstance instance;

        private MusicState state;

        private float volume;

        private bool isMuted;

        private bool isRepeat;

        /// <summary>
        /// Initializes a new instance of the <see cref="MusicPlayer"/> class.
        /// </summary>
        public MusicPlayer()
        {
            this.soundManager = new SoundManager();
            this.state = MusicState.Stopped;
            this.volume = 1f;
        }

        /// <summary>
        /// Gets the state; a track that played to its end without repeat is stopped.
        /// </summary>
        public MusicState State
        {
            get
            {
                if (this.state == MusicState.Playing && (this.instance == null || this.instance.State == SoundState.Stopped))
                {
                    this.state = MusicState.Stopped;
                }

                return this.state;
            }
        }

        public bool IsMuted
        {
            get
            {
                return this.isMuted;
            }

            set
            {
                this.isMuted = value;
                this.ApplySettings();
            }
        }

        public bool IsRepeat
        {
            get
            {
                return this.isRepeat;
            }

            set
            {
                this.isRepeat = value;
                this.ApplySettings();
            }
        }

        public float Volume
        {
            get
            {
                return this.volume;
            }

            set
            {
                this.volume = value;
                this.ApplySettings();
            }
        }

        public bool MusicEnabled
        {
            get
            {
                return true;
            }

            set
            {
            }
        }

        /// <summary>
        /// Plays a WAV file whose path is relative to the program's folder, replacing the current
        /// track.
        /// </summary>
        public void Play(MusicInfo music)
        {
            this.Release();

            byte[] data = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, music.Path));
            if (data.Length < 44 || BitConverter.ToUInt32(data, 0) != 0x46464952 || BitConverter.ToUInt32(data, 8) != 0x45564157)
            {
                return;
            }

            this.sound = new SoundBase()
            {
                Path = music.Path,
                Channels = BitConverter.ToInt16(data, 22),
                SampleRate = BitConverter.ToInt32(data, 24),
                BitsPerSample = BitConverter.ToInt16(data, 34),
                PCMData = data,
            };
            this.soundManager.UploadSound(this.sound);
            this.instance = this.soundManager.CreateInstance(this.sound);
            this.ApplySettings();
            this.instance?.Play();
            this.state = MusicState.Playing;
        }

        public void Stop()
        {
            this.instance?.Stop();
            this.state = MusicState.Stopped;
        }

        public void Resume()
        {
            this.instance?.Play();
            this.state = MusicState.Playing;
        }

        public void Pause()
        {
            this.instance?.Pause();
            this.state = MusicState.Paused;
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }

        public void Dispose()
        {
            this.Release();
        }

        private void ApplySettings()
        {
            if (this.instance != null)
            {
                this.instance.Loop = this.isRepeat;
                this.instance.Volume = this.isMuted ? 0f : this.volume;
            }
        }

        private void Release()
        {
            if (this.instance != null)
            {
                this.instance.Stop();
                this.instance.Dispose();
                this.instance = null;
            }

            if (this.sound != null)
            {
                this.soundManager.DestroySound(this.sound);
                this.sound = null;
            }
        }
    }
}
