namespace WaveEngine.Framework.Services
{
    using System;
    using WaveEngine.Common;
    using WaveEngine.Common.Helpers;
    using WaveEngine.Common.Media;
    using WaveEngine.Framework.Sound;

    /// <summary>
    /// Microphone service
    /// </summary>
    public sealed class Microphone : Service, IDisposable
    {
        /// <summary>
        /// Dispose indicator
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The platform microphone instance
        /// </summary>
        private readonly IMicrophone microphone;

        /// <summary>
        /// Last sound-bank used
        /// </summary>
        private SoundBank currentSoundBank;

        /// <summary>
        /// Sound-player instance for use with the recorded sounds
        /// </summary>
        private readonly SoundPlayer soundPlayer;

        /// <summary>
        /// Fires when audio data is available
        /// </summary>
        public event EventHandler<MicrophoneDataEventArgs> DataAvailable;

        /// <summary>
        /// Gets a value indicating whether the Microphone is recording
        /// </summary>
        public bool IsRecording
        {
            // Throws ObjectDisposedException after Dispose. IsConnected, unlike this, does not
            // check.
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Microphone");
                }

                return this.microphone.IsRecording;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the microphone is connected and avaialble for recording
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this.microphone.IsConnected;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Microphone class.
        /// </summary>
        /// <param name="microphone">The platform microphone instance</param>
        /// <param name="soundPlayer">Sound-player instance for use with the recorded sounds</param>
        internal Microphone(IMicrophone microphone, SoundPlayer soundPlayer)
        {
            if (microphone == null)
            {
                throw new ArgumentNullException("microphone", "Microphone cannot be null");
            }
            else if (soundPlayer == null)
            {
                throw new ArgumentNullException("soundPlayer", "SoundPlayer cannot be null");
            }

            this.microphone = microphone;
            this.soundPlayer = soundPlayer;
        }

        /// <summary>
        /// Destroys this instance of the Microphone class after the garbage collector determines it is no longer in use.
        /// </summary>
        ~Microphone()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Initializes the service
        /// </summary>
        protected override void Initialize()
        {
        }

        /// <summary>
        /// Destroys the service
        /// </summary>
        protected override void Terminate()
        {
        }

        /// <summary>
        /// Starts recording from the microphone using default file name for the recorded sound
        /// </summary>
        public void Start()
        {
            // A null path is handed to the platform microphone.
            this.Start(null);
        }

        /// <summary>
        /// Starts recording from the microphone
        /// </summary>
        /// <param name="filePath">Paht to use for the sound to record</param>
        public void Start(string filePath)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Microphone");
            }

            // Throws InvalidOperationException if already recording, so each recording must be
            // stopped before the next starts.
            if (this.IsRecording)
            {
                throw new InvalidOperationException("The microphone is recording already");
            }

            // Removing the handler before adding it keeps exactly one subscription across repeated
            // Start calls.
            this.microphone.DataAvailable -= this.OnDataAvailable;
            this.microphone.DataAvailable += this.OnDataAvailable;
            this.microphone.Start(filePath);
        }


        /// <summary>
        /// Stops recording from the microphone
        /// </summary>
        public void Stop()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Microphone");
            }
            else if (!this.IsRecording)
            {
                throw new InvalidOperationException("The microphone is not recording");
            }

            this.microphone.Stop();
        }

        /// <summary>
        /// Gets the last recorded sound as a SoundInfo instance
        /// </summary>
        /// <returns>The recorded sound</returns>
        public SoundInfo GetRecordedSound()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Microphone");
            }

            // Wraps the platform's current recording. Each call creates a new SoundInfo.
            SoundInfo sound = new SoundInfo(this.microphone.RecordSoundPath);
            sound.SoundEffect = new SoundEffect(this.soundPlayer, this.microphone.CurrentSoundHandle);

            // One sound bank is created lazily and registered with the player once. Every later
            // recording is added to that same bank.
            if (this.currentSoundBank == null)
            {
                this.currentSoundBank = new SoundBank();
                this.soundPlayer.RegisterSoundBank(this.currentSoundBank);
            }

            this.currentSoundBank.AddWithouthLoad(sound);

            return sound;
        }

        /// <summary>
        /// Gets the path of the last recorded sound
        /// </summary>
        /// <returns>The recorded sound path</returns>
        public string GetRecordedPath()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Microphone");
            }

            return this.microphone.RecordSoundPath;
        }

        /// <summary>
        /// Releases all unmanaged resources
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release unmanaged ans optionally managed resources
        /// </summary>
        /// <param name="disposing">True to release managed and unmanaged resources, false to release only unmanaged resources</param>
        private void Dispose(bool disposing)
        {
            // Guarded so repeated Dispose calls do nothing. The finalizer path skips the platform
            // microphone, since it may already be finalized.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.microphone.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// When the platform microphone notifies about new data available, this method is invoked to fire DataAvailable event
        /// </summary>
        /// <param name="sender">The request sender</param>
        /// <param name="e">The requested recording</param>
        private void OnDataAvailable(object sender, MicrophoneDataEventArgs e)
        {
            // The event is raised with this service as sender instead of the platform microphone.
            if (this.DataAvailable != null)
            {
                this.DataAvailable(this, e);
            }
        }
    }
}
