/*
 * Turns one sound's PCM data into an XAudio2 format and a single in-memory buffer, then plays that
 * buffer through source voices owned by instances. A SoundEffect is built with the engine and
 * mastering voice and must get its sound through Initialize before any instance is created. Each
 * instance's voice is created from the effect's format and submits the effect's shared buffer.
 * Instance state moves between Playing, Paused and Stopped through Play, Pause, Resume and Stop,
 * and also from the voice's BufferEnd callback, which either restarts a looped sound or stops it.
 * Sound3DEffectInstance follows the same pattern for a Sound3DEffect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharpDX.Multimedia;
using SharpDX.XAudio2;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Common.Media;

namespace WaveEngine.Adapter.Media
{
    /// <summary>
    /// Holds the audio data shared by all of its instances; the buffer's stream stays alive until
    /// Dispose releases it.
    /// </summary>
    internal class SoundEffect : IDisposable
    {
        public XAudio2 Xaudio2;

        public MasteringVoice MasteringVoice;

        public AudioBuffer Buffer;

        public SoundBase SoundBase;

        public WaveFormat SoundFormat;

        /// <summary>
        /// Packet table read from the sound stream and passed with every buffer submission, as
        /// packet-based formats such as xWMA need it.
        /// </summary>
        public uint[] DecodedPackets;

        /// <summary>
        /// Instances started by Play, kept here so their voices stay referenced until a later Play
        /// or Dispose destroys them.
        /// </summary>
        private readonly List<SoundEffectInstance> playedInstances = new List<SoundEffectInstance>();

        public SoundEffect(XAudio2 xaudio2, MasteringVoice masteringVoice)
        {
            this.Xaudio2 = xaudio2;
            this.MasteringVoice = masteringVoice;
        }

        public void Initialize(SoundBase sound)
        {
            this.SoundBase = sound;

            // SoundStream parses the container in PCMData to get the wave format and the sample
            // data.
            var memoryStream = new MemoryStream(sound.PCMData);
            var soundStream = new SoundStream(memoryStream);

            this.SoundFormat = soundStream.Format;
            this.DecodedPackets = soundStream.DecodedPacketsInfo;
            // The buffer keeps the stream from ToDataStream, and Dispose later releases that
            // stream, not the SoundStream closed below. EndOfStream marks this as the last buffer,
            // so a voice signals its end once the data is played.
            this.Buffer = new AudioBuffer
            {
                Stream = soundStream.ToDataStream(),
                AudioBytes = (int)soundStream.Length,
                Flags = BufferFlags.EndOfStream
            };
            soundStream.Dispose();
        }

        /// <summary>
        /// The instance gets its own source voice at once but is not tracked here, so the caller
        /// owns it and must dispose it.
        /// </summary>
        public SoundEffectInstance CreateInstance()
        {
            var instance = new SoundEffectInstance(this);
            return instance;
        }

        /// <summary>
        /// Starts a new instance with its own voice on every call. The instance is not returned to
        /// the caller. Its voice is destroyed at a later Play once it has stopped (a voice cannot be
        /// destroyed from its own callback), or when the effect is disposed.
        /// </summary>
        public void Play(float volume = 1, float pan = 0, bool looped = false)
        {
            // Walks backwards so RemoveAt does not shift an unvisited entry into the index just
            // checked. An instance counts as stopped after Stop or after a BufferEnd that did not
            // loop.
            for (int i = this.playedInstances.Count - 1; i >= 0; i--)
            {
                if (this.playedInstances[i].State == SoundState.Stopped)
                {
                    this.playedInstances[i].Dispose();
                    this.playedInstances.RemoveAt(i);
                }
            }

            var instance = this.CreateInstance();
            instance.Volume = volume;
            instance.Pan = pan;
            instance.IsLooped = looped;
            instance.Play();
            this.playedInstances.Add(instance);
        }

        public void Dispose()
        {
            // Destroys the voices Play started, then releases the shared audio data. Instances from
            // CreateInstance that are still playing depend on it, so stop them first.
            this.playedInstances.ForEach(instance => instance.Dispose());
            this.playedInstances.Clear();
            this.Buffer.Stream.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Same shape as SoundEffectInstance, with one voice per instance; here Stop leaves submitted
    /// buffers queued, and BufferEnd loops whenever IsLooped is set, without checking State.
    /// </summary>
    internal class Sound3DEffectInstance : IDisposable
    {
        public Sound3DEffect SoundEffect;

        public SourceVoice Voice;

        private float volume;

        private float pan;

        public float Volume
        {
            get
            {
                return this.volume;
            }

            set
            {
                // Clamped to [-1, 1], so 1.5 becomes 1; the voice is updated only when the clamped
                // value differs from the stored one.
                value = Math.Min(1.0f, Math.Max(-1.0f, value));
                if (this.volume != value)
                {
                    this.volume = value;
                    this.ApplyVolume(this.volume);
                }
            }
        }

        public float Pan
        {
            get
            {
                return this.pan;
            }

            set
            {
                value = Math.Min(1.0f, Math.Max(-1.0f, value));
                if (this.pan != value)
                {
                    this.pan = value;
                    this.ApplyPan(this.pan);
                }
            }
        }

        public bool IsLooped { get; set; }

        public SoundState State { get; private set; }

        public Sound3DEffectInstance(Sound3DEffect soundEffect)
        {
            this.SoundEffect = soundEffect;
            // The third argument turns on SharpDX callback events, which the BufferEnd handler
            // below relies on.
            this.Voice = new SourceVoice(soundEffect.Xaudio2, soundEffect.SoundFormat, true);

            this.Voice.BufferEnd += this.OnBufferEnd;
        }

        public void Play()
        {
            if (this.Voice != null)
            {
                this.Voice.SubmitSourceBuffer(this.SoundEffect.Buffer, this.SoundEffect.DecodedPackets);
                this.Voice.StreamEnd += this.Voice_StreamEnd;
                this.Voice.Start();

                this.State = SoundState.Playing;
            }
        }

        private void Voice_StreamEnd()
        {
        }

        public void Pause()
        {
            if (this.Voice != null && this.State == SoundState.Playing)
            {
                this.Voice.Stop();

                this.State = SoundState.Paused;
            }
        }

        public void Resume()
        {
            if (this.State == SoundState.Paused && this.Voice != null)
            {
                this.Voice.Start();

                this.State = SoundState.Playing;
            }
            else
            {
                this.Play();
            }
        }

        public void Stop()
        {
            if (this.Voice != null && !this.Voice.IsDisposed)
            {
                this.Voice.Stop();

                this.State = SoundState.Stopped;
            }
        }

        /// <summary>
        /// Handlers are detached before the voice is destroyed so a late callback cannot reach this
        /// instance; the IsDisposed check makes a second call skip the destruction.
        /// </summary>
        public void Dispose()
        {
            this.Voice.BufferEnd -= this.OnBufferEnd;
            this.Voice.StreamEnd -= this.Voice_StreamEnd;
            if (!this.Voice.IsDisposed)
            {
                this.Voice.DestroyVoice();
                this.Voice.Dispose();
            }
        }

        private void ApplyVolume(float volume)
        {
            if (this.Voice != null)
            {
                this.Voice.SetVolume(volume);
            }
        }

        private void ApplyPan(float pan)
        {
            if (this.Voice != null)
            {
                var matrix = this.ComputePanMatrix(pan);
            }
        }

        private float[] ComputePanMatrix(float pan)
        {
            var matrix = new float[] { 1, 1, 1, 1, 1, 1, 1, 1 };

            float panLeft = pan >= 0 ? 1 - pan : 1;
            float panRight = pan <= 0 ? -pan - 1 : 1;

            matrix[0] = panLeft;
            matrix[1] = panRight;

            return matrix;
        }

        /// <summary>
        /// Raised from the XAudio2 callback when the buffer finishes; looping stops the voice and
        /// then resubmits the same buffer through Play.
        /// </summary>
        private void OnBufferEnd(IntPtr obj)
        {
            if (this.IsLooped)
            {
                this.Voice.Stop();
                this.Play();
            }
            else
            {
                this.Stop();
            }
        }
    }
}
