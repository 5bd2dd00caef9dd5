using System;

namespace WaveEngine.Common.Media
{
    /// <summary>
    /// Allows you to access the audio input from the Microphone of the device
    /// </summary>
    public interface IMicrophone : IDisposable
    {
        /// <summary>
        /// Occurs when microphone buffers are ready.
        /// </summary>
        event EventHandler<MicrophoneDataEventArgs> DataAvailable;

        /// <summary>
        /// Gets a value indicating whether the device is currently recording.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is currently recording, otherwise, <c>false</c>.
        /// </value>
        bool IsRecording
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        bool IsConnected
        {
            get;
        }

        /// <summary>
        /// Gets the current sound handle.
        /// </summary>
        uint CurrentSoundHandle
        {
            // A handle that identifies the current sound for the back end.
            get;
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Gets the storage path the sound is recorded to; null when recording to no file.
        /// </summary>
        string RecordSoundPath
        {
            get;
        }

        /// <summary>
        /// Starts recording the specified file.
        /// </summary>
        /// <param name="recordSoundPath">The storage path of the file.</param>
        void Start(string recordSoundPath);

        /// <summary>
        /// Stops recording the sound.
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets the recorded sound.
        /// </summary>
        /// <returns>Recorded sound buffer</returns>
        SoundBase GetRecordedSound();
    }
}
