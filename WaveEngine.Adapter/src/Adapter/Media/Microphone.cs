// Stand-in: the capture device. No microphone is reached from here, so this reports none, as the
// Windows microphone does on a machine without an input device.
using System;
using WaveEngine.Common;
using WaveEngine.Common.Media;

namespace WaveEngine.Adapter.Media
{
    /// <summary>
    /// A microphone that is never connected: recording is refused and nothing is recorded.
    /// </summary>
    public class Microphone : IMicrophone
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Microphone"/> class.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        public Microphone(IAdapter adapter)
        {
        }

        public event EventHandler<MicrophoneDataEventArgs> DataAvailable;

        public bool IsRecording
        {
            get { return false; }
        }

        public bool IsConnected
        {
            get { return false; }
        }

        public uint CurrentSoundHandle { get; private set; }

        public string RecordSoundPath { get; private set; }

        public void Start()
        {
            this.Start(null);
        }

        public void Start(string recordSoundPath)
        {
            throw new NotSupportedException("Microphone not found");
        }

        public void Stop()
        {
            throw new NotSupportedException("Microphone not found");
        }

        public SoundBase GetRecordedSound()
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
