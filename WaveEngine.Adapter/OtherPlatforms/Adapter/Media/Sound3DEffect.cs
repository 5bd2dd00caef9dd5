using System;
using System.Collections.Generic;
using System.IO;
using SharpDX.Multimedia;
using SharpDX.XAudio2;
using WaveEngine.Common.Media;

namespace WaveEngine.Adapter.Media
{
    /// <summary>
    /// Holds a decoded sound as one XAudio2 buffer shared by all instances made from it.
    /// </summary>
    internal class Sound3DEffect : IDisposable
    {
        public XAudio2 Xaudio2;
        public AudioBuffer Buffer;
        public SoundBase SoundBase; // Here is the original sound
        public WaveFormat SoundFormat;
        public uint[] DecodedPackets;

        private readonly List<Sound3DEffectInstance> playedInstances = new List<Sound3DEffectInstance>();

        public Sound3DEffect(XAudio2 xaudio2)
        {
            this.Xaudio2 = xaudio2;
        }

        public void Initialize(SoundBase sound)
        {
            this.SoundBase = sound;

            // The PCM bytes are parsed as a wave file through SoundStream to get the format and
            // packet info.
            SharpDX.Multimedia.SoundStream stream = new SharpDX.Multimedia.SoundStream(
                new MemoryStream(sound.PCMData));
            this.SoundFormat = stream.Format;
            this.DecodedPackets = stream.DecodedPacketsInfo;
            this.Buffer = new AudioBuffer
            {
                Stream = stream.ToDataStream(),
                AudioBytes = (int)stream.Length,
                Flags = BufferFlags.EndOfStream
            };

            // The buffer keeps its own data stream, so the parser can be released here.
            stream.Dispose();
        }

        public Sound3DEffectInstance CreateInstance()
        {
            return new Sound3DEffectInstance(this);
        }

        /// <summary>
        /// Fire and forget: the instance is not returned, so it cannot be stopped afterwards. Its
        /// voice is destroyed at a later Play once it has stopped (a voice cannot be destroyed from
        /// its own callback), or when the effect is disposed.
        /// </summary>
        public void Play(float volume = 1f, float pan = 0f, bool looped = false)
        {
            for (int i = this.playedInstances.Count - 1; i >= 0; i--)
            {
                if (this.playedInstances[i].State == SoundState.Stopped)
                {
                    this.playedInstances[i].Dispose();
                    this.playedInstances.RemoveAt(i);
                }
            }

            Sound3DEffectInstance sei = this.CreateInstance();
            sei.Volume = volume;
            sei.Pan = pan;
            sei.IsLooped = looped;
            sei.Play();
            this.playedInstances.Add(sei);
        }

        public void Dispose()
        {
            this.playedInstances.ForEach(instance => instance.Dispose());
            this.playedInstances.Clear();

            // Fails if Initialize was never called, since Buffer is null until then.
            this.Buffer.Stream.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
