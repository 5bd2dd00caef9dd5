/*
 * Wraps OpenAL so the engine can load PCM sounds into buffers and play them through sources. One
 * static device and context are opened by the first manager that finds no context; later managers
 * reuse them until one is disposed. Sounds and instances get sequential uint handles, which map to
 * OpenAL buffer and source ids in SoundHandles and InstanceHandles. references lists each buffer's
 * instances so DestroySound can tear them down. A sound must be uploaded before CreateInstance can
 * use it, and instance methods return quietly for unknown handles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OpenTK;
using OpenTK.Audio.OpenAL;
using WaveEngine.Common.Math;
using Vector3 = WaveEngine.Common.Math.Vector3;
using WaveEngine.Common.Media;
using AudioMath = System.Math;

namespace WaveEngine.OpenGL
{
    public class SoundManager : ISoundManager, IDisposable
    {
        /// <summary>
        /// UploadSound skips this many bytes at the start of PCMData.
        /// </summary>
        const int WavHeaderSize = 44;
        /// <summary>
        /// UploadSound also subtracts this from the length, so trailing bytes are left out: for a
        /// 1000-byte array it uploads bytes 44 to 987, which is 944 bytes.
        /// </summary>
        const int WavOffset = 12;

        /// <summary>
        /// Static, so every manager shares one device and context; Dispose on any manager closes
        /// them for all.
        /// </summary>
        static IntPtr device;
        static ContextHandle context;

        /// <summary>
        /// Engine sound handle to OpenAL buffer id.
        /// </summary>
        public Dictionary<uint, int> SoundHandles { get; private set; }

        /// <summary>
        /// Engine instance handle to OpenAL source id.
        /// </summary>
        public Dictionary<uint, int> InstanceHandles { get; private set; }

        /// <summary>
        /// Both counters are incremented before use, so the first handle is 1 and 0 is never
        /// issued; DestroyInstance sets a destroyed instance's handle to 0 so later lookups miss.
        /// </summary>
        uint soundCount;
        uint instanceCount;
        ALError lastError;
        /// <summary>
        /// Keyed by OpenAL buffer id, not by engine sound handle.
        /// </summary>
        Dictionary<int, List<SoundInstance>> references;
        /// <summary>
        /// While true, PlayInstance queues the instance handle in pendingResumeInstances instead of
        /// starting the source.
        /// </summary>
        bool isPaused;
        List<uint> pendingResumeInstances;
        /// <summary>
        /// Reused by Apply3D for the listener orientation (forward xyz, then up xyz), so no array
        /// is allocated per call.
        /// </summary>
        float[] tempListenerOrientation;
        private object soundLock = new object();

        public SoundManager()
        {
            this.soundCount = 0;
            this.instanceCount = 0;
            this.references = new Dictionary<int, List<SoundInstance>>();
            this.pendingResumeInstances = new List<uint>();
            this.tempListenerOrientation = new float[6];
            this.SoundHandles = new Dictionary<uint, int>();
            this.InstanceHandles = new Dictionary<uint, int>();

            // Only opens a device when no context exists, so a second manager reuses the first
            // one's.
            if (context == ContextHandle.Zero)
            {
                try
                {
                    // Open failures are swallowed; device and context then stay zero, so
                    // UploadSound and CreateInstance return early from then on.
                    device = Alc.OpenDevice(string.Empty);
                }
                catch (Exception)
                {
                }

                if (device != IntPtr.Zero)
                {
                    // A null attribute list asks OpenAL for default context settings.
                    int[] attributes = null;
                    context = Alc.CreateContext(device, attributes);
                    Alc.MakeContextCurrent(context);
                }
            }
        }

        public void UploadSound(SoundBase sound)
        {
            lock (this.soundLock)
            {
                // Without a context the sound is left with no handle, so CreateInstance will later
                // return null for it.
                if (context == ContextHandle.Zero)
                {
                    return;
                }

                Alc.MakeContextCurrent(context);

                int bufferId = AL.GenBuffer();
                this.CheckError();

                ALFormat format = ALFormat.Mono8;

                // Only 8- and 16-bit mono or stereo are mapped; any other combination keeps the
                // Mono8 default.
                switch (sound.BitsPerSample)
                {
                    case 8:
                        switch (sound.Channels)
                        {
                            case 1:
                                format = ALFormat.Mono8;
                                break;

                            case 2:
                                format = ALFormat.Stereo8;
                                break;
                        }

                        break;
                    case 16:
                        switch (sound.Channels)
                        {
                            case 1:
                                format = ALFormat.Mono16;
                                break;

                            case 2:
                                format = ALFormat.Stereo16;
                                break;
                        }

                        break;
                }

                // Pinned so the garbage collector cannot move the array while OpenAL reads from
                // the raw pointer; it is freed once BufferData has copied the samples.
                System.Runtime.InteropServices.GCHandle pcmDataHandle = System.Runtime.InteropServices.GCHandle.Alloc(sound.PCMData, System.Runtime.InteropServices.GCHandleType.Pinned);
                IntPtr dataPointer = pcmDataHandle.AddrOfPinnedObject();
                AL.BufferData(bufferId, format, dataPointer + WavHeaderSize, sound.PCMData.Length - WavHeaderSize - WavOffset, sound.SampleRate);
                this.CheckError();
                pcmDataHandle.Free();

                // The new handle is stored on the sound and mapped to the buffer id.
                this.soundCount++;
                sound.SoundHandle = this.soundCount;
                this.SoundHandles[this.soundCount] = bufferId;
                this.references[bufferId] = new List<SoundInstance>();
            }
        }

        public void UploadSound(SoundBase sound, Stream stream, int sampleRate, out uint soundHandle)
        {
            throw new InvalidOperationException("Not implemented");
        }

        public void DestroySound(SoundBase sound)
        {
            int handle;
            if (!this.SoundHandles.TryGetValue(sound.SoundHandle, out handle))
            {
                return;
            }

            // Walks backwards because DestroyInstance removes each instance from this same list.
            for (int i = this.references[handle].Count - 1; i >= 0; i--)
            {
                this.StopInstance(this.references[handle][i]);
                this.DestroyInstance(this.references[handle][i]);
            }

            // Sources are deleted before the buffer, since OpenAL refuses to delete a buffer still
            // attached to a source.
            this.references.Remove(handle);

            AL.DeleteBuffer(handle);
            this.CheckError();

            this.SoundHandles.Remove(sound.SoundHandle);
        }

        public SoundInstance CreateInstance(SoundBase sound)
        {
            if (context == ContextHandle.Zero)
            {
                return null;
            }

            int handle;
            if (!this.SoundHandles.TryGetValue(sound.SoundHandle, out handle))
            {
                return null;
            }

            Alc.MakeContextCurrent(context);

            // Each instance gets its own source bound to the sound's buffer, so many instances can
            // share one buffer.
            int instance = AL.GenSource();
            this.CheckError();
            AL.BindBufferToSource(instance, handle);
            this.CheckError();

            this.instanceCount++;
            SoundInstance soundInstance = new SoundInstance();
            soundInstance.Parent = this;
            soundInstance.InstanceHandle = this.instanceCount;

            this.InstanceHandles[this.instanceCount] = instance;

            // All instances will use clamped inverse distance attenuation
            AL.DistanceModel(ALDistanceModel.InverseDistanceClamped);
            // Registered under its buffer so DestroySound can find and remove it.
            this.references[handle].Add(soundInstance);
            return soundInstance;
        }

        public void PlayInstance(SoundInstance instance)
        {
            int sourceId;
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out sourceId))
            {
                return;
            }

            // Not played now; the handle waits in pendingResumeInstances.
            if (this.isPaused)
            {
                this.pendingResumeInstances.Add(instance.InstanceHandle);
            }
            else
            {
                AL.SourcePlay(sourceId);
                this.CheckError();
            }
        }

        public void PauseInstance(SoundInstance instance)
        {
            int sourceId;
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out sourceId))
            {
                return;
            }

            AL.SourcePause(sourceId);
            this.CheckError();
        }

        public void StopInstance(SoundInstance instance)
        {
            int sourceId;
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out sourceId))
            {
                return;
            }

            AL.SourceStop(sourceId);
            this.CheckError();
        }

        /// <summary>
        /// Listener position, orientation and velocity and the Doppler factor apply to the whole
        /// context, so the last call wins for every instance.
        /// </summary>
        public void Apply3D(SoundInstance instance, SoundEmitter emitter, SoundListener listener)
        {
            int sourceId;
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out sourceId))
            {
                return;
            }

            Vector3 position = emitter.WorldTransform.Translation;
            AL.Source(sourceId, ALSource3f.Position, position.X, position.Y, position.Z);
            AL.Source(sourceId, ALSource3f.Velocity, emitter.Velocity.X, emitter.Velocity.Y, emitter.Velocity.Z);

            position = listener.WorldTransform.Translation;
            Vector3 forward = listener.WorldTransform.Forward;
            Vector3 up = listener.WorldTransform.Up;
            this.tempListenerOrientation[0] = forward.X;
            this.tempListenerOrientation[1] = forward.Y;
            this.tempListenerOrientation[2] = forward.Z;
            this.tempListenerOrientation[3] = up.X;
            this.tempListenerOrientation[4] = up.Y;
            this.tempListenerOrientation[5] = up.Z;

            AL.Listener(ALListener3f.Position, position.X, position.Y, position.Z);
            AL.Listener(ALListenerfv.Orientation, ref this.tempListenerOrientation);
            AL.Listener(ALListener3f.Velocity, listener.Velocity.X, listener.Velocity.Y, listener.Velocity.Z);

            AL.DopplerFactor(emitter.DopplerScale);
            // DistanceScale becomes the reference distance, at which the clamped inverse model
            // leaves gain unattenuated.
            AL.Source(sourceId, ALSourcef.ReferenceDistance, emitter.DistanceScale);
        }

        public SoundState InstanceState(SoundInstance instance)
        {
            int sourceId;
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out sourceId))
            {
                return SoundState.Stopped;
            }

            // Any other state, such as Initial, is reported as Stopped.
            switch (AL.GetSourceState(sourceId))
            {
                case ALSourceState.Playing: return SoundState.Playing;
                case ALSourceState.Paused: return SoundState.Paused;
                case ALSourceState.Stopped: return SoundState.Stopped;
                default: return SoundState.Stopped;
            }
        }

        public void DestroyInstance(SoundInstance instance)
        {
            int sourceId;
            // Needs a live context, a valid instance and a known handle; otherwise nothing
            // happens.
            if (context != ContextHandle.Zero
                && instance.IsValidInstance
                && this.InstanceHandles.TryGetValue(instance.InstanceHandle, out sourceId))
            {
                AL.DeleteSource(sourceId);
                this.CheckError();
                this.InstanceHandles.Remove(instance.InstanceHandle);
                // The instance's buffer is not recorded, so it is removed from every list.
                foreach (var instances in this.references.Values)
                {
                    instances.Remove(instance);
                }

                // Clearing Parent and the handle detaches the instance, so later calls with it
                // find no source.
                instance.Parent = null;
                instance.InstanceHandle = 0;
            }
        }

        public void UpdateInstanceSettings(SoundInstance instance)
        {
            int sourceId;
            if (!this.InstanceHandles.TryGetValue(instance.InstanceHandle, out sourceId))
            {
                return;
            }

            AL.Source(sourceId, ALSourcef.Gain, instance.Volume);
            this.CheckError();
            // Pitch is in octaves: 0 gives a factor of 1.0, 1 doubles the rate and -1 halves it.
            AL.Source(sourceId, ALSourcef.Pitch, (float)AudioMath.Pow(2.0, instance.Pitch));
            this.CheckError();
            AL.Source(sourceId, ALSourceb.Looping, instance.Loop);
            this.CheckError();
            // Pan becomes the source's X position with Y and Z at 0; Apply3D also sets Position,
            // so whichever call runs last takes effect.
            AL.Source(sourceId, ALSource3f.Position, instance.Pan, 0, 0);
            this.CheckError();
        }

        public void Dispose()
        {
            // Clears the instance lists without deleting sources or buffers.
            this.references.Clear();

            // The device and context opened by the first manager are closed with it.
            if (context != ContextHandle.Zero)
            {
                // The context is released as current before it is destroyed.
                Alc.MakeContextCurrent(ContextHandle.Zero);
                Alc.DestroyContext(context);
                Alc.CloseDevice(device);
                // Resetting the statics lets the next constructor open a fresh device.
                context = ContextHandle.Zero;
                device = IntPtr.Zero;
            }

            GC.SuppressFinalize(this);
        }

        private void CheckError()
        {
            // AL.GetError returns the pending error and clears it; errors are only written to the
            // console, with no newline, and never thrown.
            this.lastError = AL.GetError();

            if (this.lastError != ALError.NoError)
            {
                Console.Write("OpenAL Error: " + lastError);
            }
        }
    }
}
