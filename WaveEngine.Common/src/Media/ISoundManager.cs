using System;
using System.Collections.Generic;
using System.IO;

namespace WaveEngine.Common.Media
{
    /// <summary>
    /// Platform sound manager: uploads sounds and plays instances of them.
    /// </summary>
    public interface ISoundManager : IDisposable
    {
        /// <summary>
        /// Gets the platform buffers of the uploaded sounds, by sound handle.
        /// </summary>
        Dictionary<uint, int> SoundHandles { get; }

        /// <summary>
        /// Gets the platform sources of the sound instances, by instance handle.
        /// </summary>
        Dictionary<uint, int> InstanceHandles { get; }

        /// <summary>
        /// Uploads a sound and sets its <see cref="SoundBase.SoundHandle"/>.
        /// </summary>
        /// <param name="sound">The sound.</param>
        void UploadSound(SoundBase sound);

        /// <summary>
        /// Uploads a sound from a stream of samples.
        /// </summary>
        /// <param name="sound">The sound.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="sampleRate">The sample rate.</param>
        /// <param name="soundHandle">The handle given to the sound.</param>
        void UploadSound(SoundBase sound, Stream stream, int sampleRate, out uint soundHandle);

        /// <summary>
        /// Destroys a sound and its instances.
        /// </summary>
        /// <param name="sound">The sound.</param>
        void DestroySound(SoundBase sound);

        /// <summary>
        /// Creates an instance of an uploaded sound.
        /// </summary>
        /// <param name="sound">The sound.</param>
        /// <returns>The instance, or null if it could not be created.</returns>
        SoundInstance CreateInstance(SoundBase sound);

        /// <summary>
        /// Plays an instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        void PlayInstance(SoundInstance instance);

        /// <summary>
        /// Pauses an instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        void PauseInstance(SoundInstance instance);

        /// <summary>
        /// Stops an instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        void StopInstance(SoundInstance instance);

        /// <summary>
        /// Places an instance and the listener in 3D space.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="emitter">The emitter of the sound.</param>
        /// <param name="listener">The listener.</param>
        void Apply3D(SoundInstance instance, SoundEmitter emitter, SoundListener listener);

        /// <summary>
        /// Gets the playback state of an instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>The state.</returns>
        SoundState InstanceState(SoundInstance instance);

        /// <summary>
        /// Destroys an instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        void DestroyInstance(SoundInstance instance);

        /// <summary>
        /// Applies the volume, pitch, loop and pan of an instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        void UpdateInstanceSettings(SoundInstance instance);
    }
}
