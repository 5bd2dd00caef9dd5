/*
 * Plays sounds through OpenAL: the constructor opens the default device and one shared context,
 * UploadSound copies a sound's PCM bytes into an AL buffer, and CreateInstance binds a new AL
 * source to that buffer. Callers hold only small uint handles, which the SoundHandles and
 * InstanceHandles maps translate to AL buffer and source names. The references map ties each
 * buffer to the instances bound to it, so DestroySound can tear those instances down first. A
 * sound must be uploaded before instances can be created; instances are then played, paused,
 * stopped, positioned and tuned through their handle. AL errors are read after most calls and
 * written to the console rather than thrown.
 */
using System;
using System.Collections.Generic;
using OpenTK.Audio.OpenAL;
using WaveEngine.Common.Media;
using MathHelper = WaveEngine.Common.Math.MathHelper;
using ContextHandle = OpenTK.ContextHandle;
using WaveEngine.Common.Math;
using System.Runtime.CompilerServices;
using System.IO;

namespace WaveEngine.OpenGL
{
    public class SoundManager : ISoundManager, IDisposable
    {
        /// <summary>
        /// Only UploadSound takes this lock; the other methods run without it.
        /// </summary>
        private object soundLock = new object();
        /// <summary>
        /// Number of bytes skipped at the start of PCMData before the samples are handed to OpenAL.
        /// </summary>
        private const int WavHeaderSize = 44;
        /// <summary>
        /// Extra bytes dropped from the end of the uploaded length.
        /// </summary>
        private const int WavOffset = 12;
        /// <summary>
        /// Last sound handle issued; it is incremented before use, so the first sound gets handle
        /// 1.
        /// </summary>
        private uint soundCount;
        private uint instanceCount;
        private ALError lastError;
        /// <summary>
        /// Keyed by AL buffer name; each list holds the instances whose source is bound to that
        /// buffer.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, List<SoundInstance>> references;
        /// <summary>
        /// Instance handles whose PlayInstance call arrived while isPaused was set.
        /// </summary>
        private System.Collections.Generic.List<uint> pendingResumeInstances;
        /// <summary>
        /// Static, so every SoundManager shares one device and one context, and later constructors
        /// reuse them.
        /// </summary>
        private static IntPtr device;
        private static ContextHandle context;
        private bool isPaused;
        /// <summary>
        /// Reused buffer for the six listener orientation floats: the forward vector, then the up
        /// vector.
        /// </summary>
        private float[] tempListenerOrientation;
        public SoundManager()
        {
            this.soundCount = 0;
            this.instanceCount = 0;
            this.references = new System.Collections.Generic.Dictionary<int, List<SoundInstance>>();
            this.pendingResumeInstances = new List<uint>();
            this.tempListenerOrientation = new float[6];

            this.SoundHandles = new Dictionary<uint, int>();
            this.InstanceHandles = new Dictionary<uint, int>();

            // The device is opened only once per process. If opening fails or throws, device stays
            // zero, no context is made, and the methods that check the context return early.
            if (context == ContextHandle.Zero)
            {
                try
                {
                    device = Alc.OpenDevice(string.Empty);
                }
                catch (Exception)
                {
                }

                if (device != IntPtr.Zero)
                {
                    // A null attribute list lets OpenAL choose its defaults.
                    int[] attribute = null;
                    context = Alc.CreateContext(device, attribute);
                    Alc.MakeContextCurrent(context);
                }
            }
        }

        public Dictionary<uint, int> SoundHandles
        {
            get;
            private set;
        }

        public Dictionary<uint, int> InstanceHandles
        {
            get;
            private set;
        }

        public void UploadSound(SoundBase sound)
        {
            lock (soundLock)
            {
                if (context == ContextHandle.Zero)
                {
                    return;
                }

                // The shared context is made current before any AL names are generated.
                Alc.MakeContextCurrent(context);
                int bufferHandle = AL.GenBuffer();
                this.CheckError();

                // Bit depths other than 8 or 16, and channel counts other than 1 or 2, fall
                // through the switch and keep Mono8.
                var alformat = ALFormat.Mono8;
                switch (sound.BitsPerSample)
                {
                    case 8:
                        switch (sound.Channels)
                        {
                            case 1:
                                alformat = ALFormat.Mono8;
                                break;
                            case 2:
                                alformat = ALFormat.Stereo8;
                                break;
                        }

                        break;
                    case 16:
                        switch (sound.Channels)
                        {
                            case 1:
                                alformat = ALFormat.Mono16;
                                break;
                            case 2:
                                alformat = ALFormat.Stereo16;
                                break;
                        }

                        break;
                }

                // The managed array is pinned so its address stays fixed while OpenAL copies from
                // it; the handle is freed right after the copy.
                var uploadHandle = System.Runtime.InteropServices.GCHandle.Alloc(sound.PCMData, System.Runtime.InteropServices.GCHandleType.Pinned);
                IntPtr uploadAddress = uploadHandle.AddrOfPinnedObject();

                // Skips the 44-byte header and drops another 12 bytes from the length. For
                // example, 1056 bytes of PCMData uploads 1000 bytes starting at offset 44.
                AL.BufferData(
                    bufferHandle, alformat, uploadAddress + WavHeaderSize, sound.PCMData.Length - WavHeaderSize - WavOffset, sound.SampleRate);
                this.CheckError();
                uploadHandle.Free();

                // The sound receives the new manager handle, not the AL buffer name.
                this.soundCount++;
                sound.SoundHandle = this.soundCount;
                this.SoundHandles[this.soundCount] = bufferHandle;

                // Starts an empty instance list for this buffer; CreateInstance appends to it.
                references[bufferHandle] = new List<SoundInstance>();
            }
        }

        public void UploadSound(SoundBase sound, System.IO.Stream stream, int sampleRate, out uint soundHandle)
        {
            throw new System.InvalidOperationException("Not implemented");
        }

        public void DestroySound(SoundBase sound)
        {
            // Handles that are unknown or already destroyed are ignored.
            if (!this.SoundHandles.TryGetValue(sound.SoundHandle, out var buffer))
            {
                return;
            }

            // Destroy instances
            for (int i = references[buffer].Count - 1; i >= 0; i--)
            {
                // The loop walks backwards because DestroyInstance removes the instance from this
                // same list. Each instance is stopped before its source is deleted.
                this.StopInstance(references[buffer][i]);
                this.DestroyInstance(references[buffer][i]);
            }

            // The list and the buffer are removed only after every bound source is gone.
            references.Remove(buffer);

            AL.DeleteBuffer(buffer);
            this.CheckError();

            this.SoundHandles.Remove(sound.SoundHandle);
        }

        public SoundInstance CreateInstance(SoundBase sound)
        {
            // Returns null when there is no context or the sound was never uploaded.
            if (context == ContextHandle.Zero)
            {
                return null;
            }

            if (!this.SoundHandles.TryGetValue(sound.SoundHandle, out var buffer))
            {
                return null;
            }

            Alc.MakeContextCurrent(context);
            int source = AL.GenSource();
            this.CheckError();

            AL.BindBufferToSource(source, buffer);
            this.CheckError();

            // Instance handles come from their own counter, which also starts at 1.
            this.instanceCount++;
            SoundInstance instance = new SoundInstance();
            instance.Parent = this;

            instance.InstanceHandle = this.instanceCount;
            this.InstanceHandles[this.instanceCount] = source;

            // Sets the context-wide distance model again on every creation.
            AL.DistanceModel(ALDistanceModel.InverseDistanceClamped);

            references[buffer].Add(instance);
            return instance;
        }

        public void PlayInstance(SoundInstance instance)
        {
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out var source))
            {
                // Not created
                return;
            }

            // While paused, playback is deferred by recording the handle instead of starting the
            // source.
            if (this.isPaused)
            {
                this.pendingResumeInstances.Add(instance.InstanceHandle);
                return;
            }

            AL.SourcePlay(source);
            this.CheckError();
        }

        public void PauseInstance(SoundInstance instance)
        {
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out var source))
            {
                // Not created
                return;
            }

            AL.SourcePause(source);
            this.CheckError();
        }

        public void StopInstance(SoundInstance instance)
        {
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out var source))
            {
                // Not created
                return;
            }

            AL.SourceStop(source);
            this.CheckError();
        }

        public void Apply3D(SoundInstance instance, SoundEmitter emitter, SoundListener listener)
        {
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out var source))
            {
                // Not created
                return;
            }

            // The source position is the translation of the emitter's world transform.
            Vector3 emitterPosition = emitter.WorldTransform.Translation;
            AL.Source(source, ALSource3f.Position, emitterPosition.X, emitterPosition.Y, emitterPosition.Z);
            AL.Source(source, ALSource3f.Velocity, emitter.Velocity.X, emitter.Velocity.Y, emitter.Velocity.Z);

            Vector3 listenerPosition = listener.WorldTransform.Translation;
            Vector3 ahead = listener.WorldTransform.Forward;
            Vector3 up = listener.WorldTransform.Up;
            // OpenAL expects the orientation as the forward vector followed by the up vector.
            tempListenerOrientation[0] = ahead.X;
            tempListenerOrientation[1] = ahead.Y;
            tempListenerOrientation[2] = ahead.Z;
            tempListenerOrientation[3] = up.X;
            tempListenerOrientation[4] = up.Y;
            tempListenerOrientation[5] = up.Z;

            // Listener and Doppler settings apply to the whole context, so each call overwrites
            // them for every source.
            AL.Listener(ALListener3f.Position, listenerPosition.X, listenerPosition.Y, listenerPosition.Z);
            AL.Listener(ALListenerfv.Orientation, ref tempListenerOrientation);
            AL.Listener(ALListener3f.Velocity, listener.Velocity.X, listener.Velocity.Y, listener.Velocity.Z);
            AL.DopplerFactor(emitter.DopplerScale);

            // DistanceScale becomes the reference distance, the distance within which the clamped
            // inverse model applies no attenuation.
            AL.Source(source, ALSourcef.ReferenceDistance, emitter.DistanceScale);
        }

        public SoundState InstanceState(SoundInstance instance)
        {
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out var source))
            {
                // Not created
                return SoundState.Stopped;
            }

            // Any state not listed, such as Initial, is reported as Stopped.
            ALSourceState state = AL.GetSourceState(source);
            switch (state)
            {
                case ALSourceState.Playing:
                    return SoundState.Playing;
                case ALSourceState.Paused:
                    return SoundState.Paused;
                case ALSourceState.Stopped:
                    return SoundState.Stopped;
            }

            return SoundState.Stopped;
        }

        public void DestroyInstance(SoundInstance instance)
        {
            if (context == ContextHandle.Zero)
            {
                return;
            }

            if (!instance.IsValidInstance)
            {
                return;
            }

            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out var source))
            {
                return;
            }

            // destroy source
            AL.DeleteSource(source);
            this.CheckError();

            this.InstanceHandles.Remove(instance.InstanceHandle);

            // The instance does not record its owning buffer, so it is removed from every list.
            foreach (var instances in this.references.Values)
            {
                instances.Remove(instance);
            }

            // Clearing the handle makes later lookups for this instance miss, since issued handles
            // start at 1.
            instance.Parent = null;
            instance.InstanceHandle = 0;
        }

        public void UpdateInstanceSettings(SoundInstance instance)
        {
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out var source))
            {
                // Not created
                return;
            }

            AL.Source(source, ALSourcef.Gain, instance.Volume);
            this.CheckError();

            // Pitch is given in octaves: 1 gives a multiplier of 2, 0 gives 1, and -1 gives 0.5.
            AL.Source(source, ALSourcef.Pitch, (float)Math.Pow(2, instance.Pitch));
            this.CheckError();

            AL.Source(source, ALSourceb.Looping, instance.Loop);
            this.CheckError();

            // Pan is applied as the source's x position, with y and z set to zero. This overwrites
            // any position set by Apply3D.
            AL.Source(source, ALSource3f.Position, instance.Pan, 0, 0);
            this.CheckError();
        }

        public void Dispose()
        {
            // Only the bookkeeping is cleared; AL buffers, sources, the context and the device are
            // left as they are.
            this.references.Clear();
            GC.SuppressFinalize(this);
        }

        private void CheckError()
        {
            // Reads and clears the AL error flag. Errors are only written to the console, so
            // execution continues.
            this.lastError = AL.GetError();
            if (lastError != ALError.NoError)
            {
                Console.Write("OpenAL Error: " + lastError);
            }
        }
    }
}
