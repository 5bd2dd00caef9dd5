/*
 * Records audio from the first NAudio input device in the format set in the constructor, raising
 * DataAvailable for each captured buffer and, when a path is given, writing the audio to a WAV
 * storage file. A private state goes from Stopped to Recording, then to RequestedStop once Stop is
 * called, and back to Stopped only when NAudio raises RecordingStopped, so Start can run again
 * only after that event. After Stop on a session with a path, GetRecordedSound returns a SoundBase
 * that points at the written file.
 */
using NAudio.Wave;
using System;
using WaveEngine.Common;
using WaveEngine.Common.IO;
using WaveEngine.Common.Media;

namespace WaveEngine.Adapter.Media
{
    public class Microphone : IMicrophone
    {
        private IAdapter adapter;
        private WaveIn waveIn;
        private RecordingState recordingState;
        private WavFileWriter writer;
        private WavFormat recordingFormat;
        private SoundBase soundBase;
        private string recordSoundPath;

        public event EventHandler<MicrophoneDataEventArgs> DataAvailable;

        public bool IsRecording
        {
            get { return this.recordingState == RecordingState.Recording; }
        }

        public bool IsConnected { get; private set; }

        public string RecordSoundPath
        {
            get { return this.recordSoundPath; }
        }

        public uint CurrentSoundHandle { get; private set; }

        public Microphone(IAdapter adapter)
        {
            this.adapter = adapter;
            // Connection is decided once here from the input device count and is not updated
            // later.
            this.IsConnected = WaveIn.DeviceCount > 0;
            this.recordingFormat = new WavFormat(44100, 1);
        }

        public void Start()
        {
            this.Start(null);
        }

        public void Start(String recordSoundPath)
        {
            if(!this.IsConnected)
                throw new NotSupportedException("Microphone not found");

            // Start is refused until the previous session's RecordingStopped event has set the
            // state back to Stopped.
            if (this.recordingState != RecordingState.Stopped)
            {
                throw new InvalidOperationException("Can't begin recording while we are in this state: " + this.recordingState);
            }

            this.recordSoundPath = recordSoundPath;
            this.waveIn = new WaveIn();
            this.waveIn.DeviceNumber = 0;
            // Handlers are attached to each new WaveIn before recording starts; Stop detaches
            // DataAvailable, and OnRecordingStopped detaches itself.
            this.waveIn.DataAvailable += this.OnWaveInDataAvailable;
            this.waveIn.RecordingStopped += this.OnRecordingStopped;
            this.waveIn.WaveFormat = new NAudio.Wave.WaveFormat(this.recordingFormat.SampleRate, this.recordingFormat.BitsPerSample, this.recordingFormat.Channels);
            this.recordingState = RecordingState.Stopped;
            
            this.waveIn.StartRecording();
            this.recordingState = RecordingState.Recording;

            // Create Sound
            if (this.recordSoundPath != null)
            {
                // Only a session with a path opens a storage file and a WAV writer over it.
                var stream = adapter.IOManager.OpenStorageFile(this.recordSoundPath, FileMode.Create);
                this.writer = new WavFileWriter(stream, this.recordingFormat);
            }
        }

        public void Stop()
        {
            if(!this.IsConnected)
                throw new NotSupportedException("Microphone not found");

            if (this.recordingState == RecordingState.Recording)
            {
                // DataAvailable is detached first so that no further buffers reach listeners or
                // the writer, which is disposed just below.
                this.waveIn.DataAvailable -= this.OnWaveInDataAvailable;
                // RequestedStop holds until OnRecordingStopped switches the state to Stopped.
                this.recordingState = RecordingState.RequestedStop;
                this.waveIn.StopRecording();

                if (this.recordSoundPath != null)
                {
                    this.writer.Dispose();
                    this.writer = null;
                    // The sound holds only the path and is rebuilt on each stopped session that
                    // had a path.
                    this.soundBase = new SoundBase();
                    this.soundBase.Path = this.RecordSoundPath;
                }
            }
        }

        public SoundBase GetRecordedSound()
        {
            return this.soundBase;
        }

        public void Dispose()
        {
            if (this.IsRecording)
            {
                this.Stop();
                if (this.writer != null)
                {
                    this.writer.Dispose();
                }
            }
        }

        private void DestroyRecordedSound()
        {
            if (this.adapter.IOManager.ExistsStorageFile(this.RecordSoundPath))
                this.adapter.IOManager.DeleteStorageFile(this.RecordSoundPath);
        }

        private void OnRecordingStopped(object sender, StoppedEventArgs e)
        {
            this.recordingState = RecordingState.Stopped;
            this.waveIn.RecordingStopped -= this.OnRecordingStopped;
        }

        private void OnWaveInDataAvailable(object sender, WaveInEventArgs e)
        {
            var buffer = e.Buffer;
            var bytesRecorded = e.BytesRecorded;

            if (this.DataAvailable != null)
            {
                this.DataAvailable(this, new MicrophoneDataEventArgs(buffer, bytesRecorded));
            }

            if (this.recordSoundPath != null)
            {
                this.WriteToFile(buffer, bytesRecorded);
            }
        }

        private void WriteToFile(byte[] buffer, int bytesRecorded)
        {
            // Caps the file at sixty seconds of audio: average bytes per second times 60.
            long maxFileLength = this.recordingFormat.AverageBytesPerSecond * 60;

            if (this.recordingState == RecordingState.Recording || this.recordingState == RecordingState.RequestedStop)
            {
                // For example, a cap of 1000, a writer length of 990 and a 40-byte buffer give 10,
                // which is positive, so the buffer is written; at a length of 1000 the result is 0
                // and Stop ends the session.
                var remainingSpace = Math.Min(maxFileLength - this.writer.Length, bytesRecorded);

                if (remainingSpace > 0)
                {
                    this.writer.Write(buffer, 0, bytesRecorded);
                }
                else
                {
                    this.Stop();
                }
            }
        }

        /// <summary>
        /// RequestedStop covers the gap between calling StopRecording on WaveIn and receiving its
        /// RecordingStopped event.
        /// </summary>
        private enum RecordingState
        {
            Stopped,
            Recording,
            RequestedStop
        }
    }
}
