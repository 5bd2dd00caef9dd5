using System;

namespace WaveEngine.Common.Media
{
    /// <summary>
    /// Data recorded by the microphone.
    /// </summary>
    public class MicrophoneDataEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MicrophoneDataEventArgs"/> class.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bytesRecorded">The number of bytes recorded into the buffer.</param>
        public MicrophoneDataEventArgs(byte[] buffer, int bytesRecorded)
        {
            this.Buffer = buffer;
            this.BytesRecorded = bytesRecorded;
        }

        /// <summary>
        /// Gets the buffer.
        /// </summary>
        public byte[] Buffer { get; private set; }

        /// <summary>
        /// Gets the number of bytes recorded into the buffer.
        /// </summary>
        public int BytesRecorded { get; private set; }
    }
}
