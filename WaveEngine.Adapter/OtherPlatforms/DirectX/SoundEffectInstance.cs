/*
 * Plays a SoundEffect's decoded buffer through one XAudio2 source voice and tracks a simple
 * Playing/Paused/Stopped state. Volume, Pan and Pitch clamp their input and push it to the voice
 * only when the value changes; pan becomes a left/right output matrix and pitch becomes a
 * frequency ratio. Play submits the whole buffer and starts the voice, and the voice's BufferEnd
 * callback then either replays it for looping or stops the instance. Apply3D runs X3DAudio
 * positioning, which overwrites the voice's frequency ratio and output matrix with Doppler and
 * spatial values.
 */
using System;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Media;
using WaveEngine.Common.Tools;
using WaveEngine.Framework.Graphics;
using SharpDX;
using SharpDX.Multimedia;
using SharpDX.XAudio2;

namespace WaveEngine.DirectX
{
    internal class SoundEffectInstance : IDisposable
    {
        /// <summary>
        /// Supplies the buffer, format, XAudio2 device, X3DAudio instance and mastering voice that
        /// this instance plays through.
        /// </summary>
        public SoundEffect SoundEffect;

        public SourceVoice Voice;

        /// <summary>
        /// X3DAudio state is null until the first Apply3D call, which creates it; later calls reuse
        /// it.
        /// </summary>
        private SharpDX.X3DAudio.Emitter emitter;
        private SharpDX.X3DAudio.Listener listener;
        private SharpDX.X3DAudio.DspSettings dspSettings;

        /// <summary>
        /// Volume starts at full gain, while pan and pitch start at 0, meaning centred and at the
        /// original rate.
        /// </summary>
        private float volume = 1.0f;
        private float pan;
        private float pitch;

        public float Volume
        {
            get
            {
                return this.volume;
            }

            set
            {
                // Clamping happens before the comparison, so an out-of-range value that clamps to
                // the current one changes nothing.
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

        public float Pitch
        {
            get
            {
                return this.pitch;
            }

            set
            {
                value = Math.Min(1.0f, Math.Max(-1.0f, value));

                if (this.pitch != value)
                {
                    this.pitch = value;
                    this.ApplyPitch(this.pitch);
                }
            }
        }

        public bool IsLooped
        {
            get;
            set;
        }

        public SoundState State
        {
            get;
            private set;
        }

        public SoundEffectInstance(SoundEffect soundEffect)
        {
            this.SoundEffect = soundEffect;

            // The true argument enables callback events, which the BufferEnd handler below needs
            // for looping and stopping.
            this.Voice = new SourceVoice(soundEffect.Xaudio2, this.SoundEffect.SoundFormat, true);

            this.Voice.BufferEnd += this.OnBufferEnd;
        }

        public void Play()
        {
            if (this.Voice != null)
            {
                // Each call resubmits the full decoded buffer, so Play after a stop starts from
                // the beginning.
                this.Voice.SubmitSourceBuffer(this.SoundEffect.Buffer, this.SoundEffect.DecodedPackets);

                // Removing before adding keeps exactly one StreamEnd handler however many times
                // Play runs.
                this.Voice.StreamEnd -= this.Voice_StreamEnd;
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
            // Pausing only affects a playing voice; Voice.Stop keeps the play position, so Resume
            // can continue from it.
            if (this.Voice != null && this.State == SoundState.Playing)
            {
                this.Voice.Stop();
                this.State = SoundState.Paused;
            }
        }

        public void Resume()
        {
            // Anything other than a paused instance restarts through Play and resubmits the
            // buffer; a paused voice simply starts again.
            if (this.State != SoundState.Paused || this.Voice == null)
            {
                this.Play();
            }
            else
            {
                this.Voice.Start();
                this.State = SoundState.Playing;
            }
        }

        public void Stop()
        {
            if (this.Voice != null && !this.Voice.IsDisposed)
            {
                // The order matters: State must read Stopped before FlushSourceBuffers drops the
                // queued buffer.
                this.Voice.Stop();
                this.State = SoundState.Stopped;
                this.Voice.FlushSourceBuffers();
            }
        }

        public void Apply3D(Common.Media.SoundEmitter soundEmitter, Common.Media.SoundListener soundListener)
        {
            if (this.emitter == null)
            {
                this.emitter = new SharpDX.X3DAudio.Emitter();
            }

            // Orientation, position and velocity are copied on each call, so Apply3D must be
            // called again whenever the emitter or listener moves.
            GraphicsHelpers.ToSharpDXVector(soundEmitter.WorldTransform.Backward, out this.emitter.OrientFront);
            GraphicsHelpers.ToSharpDXVector(soundEmitter.WorldTransform.Up, out this.emitter.OrientTop);
            GraphicsHelpers.ToSharpDXVector(soundEmitter.WorldTransform.Translation, out this.emitter.Position);
            GraphicsHelpers.ToSharpDXVector(soundEmitter.Velocity, out this.emitter.Velocity);

            this.emitter.DopplerScaler = soundEmitter.DopplerScale;
            this.emitter.CurveDistanceScaler = soundEmitter.DistanceScale;
            this.emitter.ChannelCount = this.SoundEffect.SoundFormat.Channels;

            // Multichannel emitters need one azimuth per channel; the array is allocated once and
            // left at zero.
            if (this.emitter.ChannelCount > 1 && this.emitter.ChannelAzimuths == null)
            {
                this.emitter.ChannelAzimuths = new float[this.emitter.ChannelCount];
            }

            if (this.listener == null)
            {
                this.listener = new SharpDX.X3DAudio.Listener();
            }

            GraphicsHelpers.ToSharpDXVector(soundListener.WorldTransform.Backward, out this.listener.OrientFront);
            GraphicsHelpers.ToSharpDXVector(soundListener.WorldTransform.Up, out this.listener.OrientTop);
            GraphicsHelpers.ToSharpDXVector(soundListener.WorldTransform.Translation, out this.listener.Position);
            GraphicsHelpers.ToSharpDXVector(soundListener.Velocity, out this.listener.Velocity);

            if (this.dspSettings == null)
            {
                // The matrix is sized source channels by mastering-voice input channels, for
                // example 2 × 6 gives 12 entries, and it is built once from the first call's
                // format.
                this.dspSettings = new SharpDX.X3DAudio.DspSettings(this.SoundEffect.SoundFormat.Channels, this.SoundEffect.MasteringVoice.VoiceDetails.InputChannelCount);
            }

            SharpDX.X3DAudio.CalculateFlags calculatedFlags = SharpDX.X3DAudio.CalculateFlags.Matrix |
                                                                SharpDX.X3DAudio.CalculateFlags.Doppler |
                                                                SharpDX.X3DAudio.CalculateFlags.LpfDirect;

            // Calculate fills dspSettings with the Doppler factor and mixing matrix that the flags
            // request.
            this.SoundEffect.X3dAudio.Calculate(this.listener, this.emitter, calculatedFlags, this.dspSettings);

            // These replace the ratio set by Pitch and the matrix set by Pan until those
            // properties change again.
            this.Voice.SetFrequencyRatio(this.dspSettings.DopplerFactor);
            this.Voice.SetOutputMatrix(this.SoundEffect.MasteringVoice, this.dspSettings.SourceChannelCount, this.dspSettings.DestinationChannelCount, this.dspSettings.MatrixCoefficients);
        }

        public void Dispose()
        {
            // The handlers are detached first so no callback reaches this instance once the voice
            // is destroyed.
            this.Voice.BufferEnd -= this.OnBufferEnd;
            this.Voice.StreamEnd -= this.Voice_StreamEnd;

            if (!this.Voice.IsDisposed)
            {
                this.Voice.DestroyVoice();
                Voice.Dispose();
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
			if (Voice != null)
			{
				var intSrcChannels = this.SoundEffect.SoundFormat.Channels;
				var intDstChannels = this.SoundEffect.MasteringVoice.VoiceDetails.InputChannelCount;
				// The matrix is rebuilt from the current channel counts on each pan change.
				var pan2CMatrix = this.ComputePanMatrix(intSrcChannels, intDstChannels, pan);
				this.Voice.SetOutputMatrix(intSrcChannels, intDstChannels, pan2CMatrix);
			}
        }

      
        private void ApplyPitch(float pitch)
        {
            if (this.Voice != null)
            {
                // Pitch is measured in octaves: 1 gives a ratio of 2, 0 gives 1, and -1 gives 0.5.
                float frequencyRatio = (float)Math.Pow(2, pitch);
                this.Voice.SetFrequencyRatio(frequencyRatio);
            }
        }

        private float[] ComputePanMatrix(int srcChannels, int dstChannels, float pan)
        {
            pan = MathHelper.Clamp(pan, -1, 1);

            // At least 8 entries; only the left and right gains are ever non-zero.
            var matrix = new float[Math.Max(srcChannels * dstChannels, 8)];

            for (int i = 0; i < matrix.Length; ++i)
            {
                matrix[i] = 0;
            }

            // This is a linear crossfade: pan -1 gives left 1 and right 0, pan 0 gives 0.5 each,
            // and pan 1 gives left 0 and right 1.
            var leftRight = 0.5f - (pan * 0.5f);
            var rightLeft = 0.5f + (pan * 0.5f);
            matrix[0] = leftRight; // FL -> L;
            // With a stereo source, index 3 addresses the second source channel in the second
            // output row.
            matrix[(2 * srcChannels) - 1] = rightLeft; // FR -> R;

            return matrix;
        }

        private void OnBufferEnd(IntPtr obj)
        {
            // Looping restarts by stopping and resubmitting the buffer through Play; a buffer
            // flushed by Stop does not restart it.
            if (this.IsLooped && this.State == SoundState.Playing)
            {
                this.Voice.Stop();
                this.Play();
            }
            else
            {
                // A buffer that ends without looping goes through Stop, so State becomes Stopped.
                this.Stop();
            }
        }
    }
}
