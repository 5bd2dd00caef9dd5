using System;
using WaveEngine.Mathematics;

namespace WaveEngine.Common.Audio
{
    /// <summary>
    /// Audio device to transform audio buffers with sources to the output device.
    /// </summary>
    public abstract class AudioDevice : IDisposable
    {
        private float masterVolume;

        /// <summary>
        /// Constructor.
        /// </summary>
        public AudioDevice()
        {
            // The field is set directly, so the abstract SetMasterVolume is not invoked before
            // derived constructors run. Implementations must apply the initial full volume
            // themselves.
            this.masterVolume = 1;
        }

        /// <summary>
        /// Default listener for rendering without 3D effects (panning, distance and doppler).
        /// </summary>
        public abstract AudioListener DefaultListener { get; }

        /// <summary>
        /// Gets or sets the volume of the final mix.
        /// </summary>
        public float MasterVolume
        {
            get
            {
                return this.masterVolume;
            }

            set
            {
                // Clamped to [0, 1]: 1.5 stores 1 and -0.2 stores 0. The implementation is
                // notified on every set, even when the value is unchanged.
                this.masterVolume = MathHelper.Clamp(value, 0f, 1f);
                this.SetMasterVolume(this.masterVolume);
            }
        }

        /// <summary>
        /// Called when the master volume changes.
        /// </summary>
        /// <param name="volume">The volume.</param>
        protected abstract void SetMasterVolume(float volume);

        /// <summary>
        /// Create source for processing buffers.
        /// </summary>
        /// <param name="format">The wave format.</param>
        /// <returns>An AudioSource instance.</returns>
        public abstract AudioSource CreateAudioSource(WaveFormat format);

        /// <summary>
        /// Create buffer for storing audio PCM data.
        /// </summary>
        /// <returns>An AudioBuffer instance.</returns>
        public abstract AudioBuffer CreateAudioBuffer();

        /// <summary>
        /// Releases resources.
        /// </summary>
        public abstract void Dispose();
    }
}
