/*
 * Plays one SoundEffect through its own XAudio2 source voice, tracking Playing, Paused and Stopped
 * so Pause and Resume act only from the right state. The voice is created in the constructor from
 * the effect's format, and each Play submits the effect's shared buffer and starts it. Volume goes
 * straight to the voice, while Pan becomes an output matrix that routes the source channels into
 * the mastering voice's inputs. When the buffer ends, OnBufferEnd either resubmits it for a
 * looped, still-playing sound or stops and flushes the voice.
 */
using System;
using SharpDX.XAudio2;
using WaveEngine.Common.Math;
using WaveEngine.Common.Media;

namespace WaveEngine.Adapter.Media
{
    internal class SoundEffectInstance : IDisposable
    {
        public SoundEffect SoundEffect;

        public SourceVoice Voice;

        /// <summary>
        /// A new XAudio2 voice also plays at volume 1, so assigning 1 leaves the voice untouched.
        /// </summary>
        private float volume = 1.0f;

        private float pan;

        public float Volume
        {
            get
            {
                return this.volume;
            }

            set
            {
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

        public SoundEffectInstance(SoundEffect soundEffect)
        {
            this.SoundEffect = soundEffect;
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
            // Only a paused instance continues where it was; from Stopped, Resume falls through to
            // Play and starts over.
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
                // Flushing drops what is left of the submitted buffer, so the next Play, which
                // submits the whole buffer again, starts from the beginning.
                this.Voice.FlushSourceBuffers();
            }
        }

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
                int sourceChannels = this.SoundEffect.SoundFormat.Channels;
                // The mastering voice's input channel count sets the destination size, for example
                // 2 for stereo output, so a stereo source needs a 2 x 2 matrix.
                int destinationChannels = this.SoundEffect.MasteringVoice.VoiceDetails.InputChannelCount;
                var matrix = this.ComputePanMatrix(sourceChannels, destinationChannels, pan);
                this.Voice.SetOutputMatrix(sourceChannels, destinationChannels, matrix);
            }
        }

        private float[] ComputePanMatrix(int srcChannels, int dstChannels, float pan)
        {
            pan = MathHelper.Clamp(pan, -1.0f, 1.0f);

            // At least 8 entries are allocated, and every entry except the left and right gains
            // stays at zero.
            float[] matrix = new float[Math.Max(srcChannels * dstChannels, 8)];

            for (int i = 0; i < matrix.Length; i++)
            {
                matrix[i] = 0;
            }

            // Constant-sum pan: -1 gives left 1 and right 0, 0 gives 0.5 each, and 0.5 gives 0.25
            // and 0.75.
            float panLeft = 0.5f - (pan * 0.5f);
            float panRight = 0.5f + (pan * 0.5f);

            matrix[0] = panLeft;
            // XAudio2 stores the gain from source channel s to destination d at index d *
            // srcChannels + s. Index 0 is source 0 to the left output, and (2 * srcChannels) - 1
            // is the last source channel to the right output: index 1 for mono and index 3 (right
            // to right) for stereo.
            matrix[(2 * srcChannels) - 1] = panRight;

            return matrix;
        }

        private void OnBufferEnd(IntPtr obj)
        {
            // Looping also requires State Playing, so an instance that was paused or stopped when
            // the buffer ended is stopped and flushed instead of restarted.
            if (this.IsLooped && this.State == SoundState.Playing)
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
