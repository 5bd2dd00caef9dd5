using System;

namespace WaveEngine.Common.Media
{
    /// <summary>
    /// A playing copy of a sound. Its settings and commands go to the sound manager that created
    /// it; once destroyed it does nothing.
    /// </summary>
    public class SoundInstance : IDisposable
    {
        private float volume;

        private float pitch;

        private float pan;

        private bool loop;

        /// <summary>
        /// Initializes a new instance of the <see cref="SoundInstance"/> class.
        /// </summary>
        public SoundInstance()
        {
            this.volume = 1;
        }

        /// <summary>
        /// Gets or sets the sound manager that created the instance; null once it is destroyed.
        /// </summary>
        public ISoundManager Parent { get; set; }

        /// <summary>
        /// Gets or sets the handle the sound manager gave the instance; 0 once it is destroyed.
        /// </summary>
        public uint InstanceHandle { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the sound bank the sound belongs to.
        /// </summary>
        public int BankId { get; set; }

        /// <summary>
        /// Gets a value indicating whether the instance still has a sound manager.
        /// </summary>
        public bool IsValidInstance
        {
            get
            {
                return this.Parent != null;
            }
        }

        /// <summary>
        /// Gets the playback state; a destroyed instance is stopped.
        /// </summary>
        public SoundState State
        {
            get
            {
                return this.IsValidInstance ? this.Parent.InstanceState(this) : SoundState.Stopped;
            }
        }

        /// <summary>
        /// Gets or sets the volume, from 0 to 1.
        /// </summary>
        public float Volume
        {
            get
            {
                return this.volume;
            }

            set
            {
                this.volume = value;
                this.UpdateSettings();
            }
        }

        /// <summary>
        /// Gets or sets the pitch in octaves; 0 plays at normal speed.
        /// </summary>
        public float Pitch
        {
            get
            {
                return this.pitch;
            }

            set
            {
                this.pitch = value;
                this.UpdateSettings();
            }
        }

        /// <summary>
        /// Gets or sets the pan, from -1 (left) to 1 (right).
        /// </summary>
        public float Pan
        {
            get
            {
                return this.pan;
            }

            set
            {
                this.pan = value;
                this.UpdateSettings();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the sound starts again when it ends.
        /// </summary>
        public bool Loop
        {
            get
            {
                return this.loop;
            }

            set
            {
                this.loop = value;
                this.UpdateSettings();
            }
        }

        /// <summary>
        /// Plays the instance, or resumes it if paused.
        /// </summary>
        public void Play()
        {
            if (this.IsValidInstance)
            {
                this.Parent.PlayInstance(this);
            }
        }

        /// <summary>
        /// Pauses the instance.
        /// </summary>
        public void Pause()
        {
            if (this.IsValidInstance)
            {
                this.Parent.PauseInstance(this);
            }
        }

        /// <summary>
        /// Stops the instance.
        /// </summary>
        public void Stop()
        {
            if (this.IsValidInstance)
            {
                this.Parent.StopInstance(this);
            }
        }

        /// <summary>
        /// Destroys the instance in its sound manager.
        /// </summary>
        public void Dispose()
        {
            if (this.IsValidInstance)
            {
                this.Parent.DestroyInstance(this);
            }
        }

        private void UpdateSettings()
        {
            if (this.IsValidInstance)
            {
                this.Parent.UpdateInstanceSettings(this);
            }
        }
    }
}
