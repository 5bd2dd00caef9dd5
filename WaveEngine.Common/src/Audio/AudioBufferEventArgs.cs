using System;

namespace WaveEngine.Common.Audio
{
    /// <summary>
    /// Event arguments for audio buffer related events.
    /// </summary>
    public class AudioBufferEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the buffer.
        /// </summary>
        public AudioBuffer Buffer { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioBufferEventArgs"/> class.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        public AudioBufferEventArgs(AudioBuffer buffer)
        {
            // The setter is private, so the buffer is fixed for the life of the args. A null
            // buffer is not rejected.
            this.Buffer = buffer;
        }
    }
}
