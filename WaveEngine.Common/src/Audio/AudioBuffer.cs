using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WaveEngine.Common.Dependencies;

namespace WaveEngine.Common.Audio
{
    /// <summary>
    /// Represents audio PCM data.
    /// </summary>
    public abstract class AudioBuffer : IDisposable, ILoadable, IDependencyObject
    {
        /// <summary>
        /// Counts enqueues not yet processed. Any positive value makes State report Pending.
        /// </summary>
        private int pendingCount;
        private bool isDisposed;

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets the reader version for serialization/serialization compatibility.
        /// </summary>
        /// <value>The version.</value>
        public Version ReaderVersion
        {
            get
            {
                // Version of the assembly that contains AudioBuffer, not of a derived type's
                // assembly.
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Gets the asset state.
        /// </summary>
        /// <value>The asset state.</value>
        public AudioBufferStates State
        {
            get
            {
                // Disposed takes precedence, so a disposed buffer that is still queued reports
                // Disposed.
                if (isDisposed)
                {
                    return AudioBufferStates.Disposed;
                }
                else if (pendingCount > 0)
                {
                    return AudioBufferStates.Pending;
                }

                return AudioBufferStates.Unused;
            }
        }

        /// <summary>
        /// Gets the buffer size (in bytes).
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Gets the wave format of the decoded PCM data.
        /// </summary>
        public WaveFormat Format { get; private set; }

        /// <summary>
        /// Gets the playback duration of the buffer (with the specified format).
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                // A null Format, before any fill or after Dispose, yields zero instead of
                // throwing.
                return this.Format?.ConvertByteSizeToDuration(this.Length) ?? TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Gets the sample count of the buffer (with the specified format).
        /// </summary>
        public int SampleCount
        {
            get
            {
                return this.Format?.ConvertByteSizeToSampleCount(this.Length) ?? 0;
            }
        }

        /// <summary>
        /// Occurs when the associated PCM data resource has been invalidated and
        /// must be reloaded.
        /// </summary>
        public event EventHandler<ILoadable> Invalidated;

        /// <summary>
        /// Base dependency object properties.
        /// </summary>
        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();

        /// <summary>
        /// Each OnEnqueue needs a matching OnProcessed. Otherwise the buffer stays Pending and
        /// every Fill throws.
        /// </summary>
        internal void OnEnqueue()
        {
            this.pendingCount++;
        }

        internal void OnProcessed()
        {
            this.pendingCount--;
        }

        /// <summary>
        /// Fills the buffer with the specified PCM stream.
        /// </summary>
        /// <param name="stream">PCM stream to read.</param>
        /// <param name="bufferSize">Size in bytes to read, must be block aligned.</param>
        /// <param name="format">PCM format of the serialized data.</param>
        /// <returns>PCM data stored in the buffer.</returns>
        public async Task FillAsync(Stream stream, int bufferSize, WaveFormat format)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            if (bufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException("bufferSize", "Size must be greater than zero");
            }

            // Implementations can rely on receiving only whole blocks, never a partial one.
            if (!format.IsAlignedByteSize(bufferSize))
            {
                throw new ArgumentOutOfRangeException("bufferSize", "Size must be block aligned");
            }

            // The state check runs after argument validation, so bad arguments throw
            // ArgumentException even on a busy or disposed buffer.
            this.CheckBufferState();

            // Length and Format are set before the copy, so they already describe the new data if
            // the internal fill throws.
            this.UpdateProperties(bufferSize, format);
            await this.InternalFillAsync(stream, bufferSize);
        }

        /// <summary>
        /// Fills the buffer with the specified PCM stream.
        /// </summary>
        /// <param name="stream">PCM stream to read.</param>
        /// <param name="byteCount">Size in bytes to read, must be block aligned.</param>
        /// <param name="format">PCM format of the serialized data.</param>
        public void Fill(Stream stream, int byteCount, WaveFormat format)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            if (byteCount <= 0)
            {
                throw new ArgumentOutOfRangeException("byteCount", "Size must be greater than zero");
            }

            if (!format.IsAlignedByteSize(byteCount))
            {
                throw new ArgumentOutOfRangeException("byteCount", "Size must be block aligned");
            }

            this.CheckBufferState();

            this.UpdateProperties(byteCount, format);
            this.InternalFill(stream, byteCount);
        }

        /// <summary>
        /// Fills the buffer with the specified PCM buffer.
        /// </summary>
        /// <typeparam name="TBuffer">
        /// PCM buffer type i.e. "byte" array when each value is 1 byte or "short"
        /// array when each value is 2 bytes.
        /// </typeparam>
        /// <param name="buffer">PCM buffer.</param>
        /// <param name="offset">Starting position in the array at which to start reading values.</param>
        /// <param name="count">Number of values to read in the buffer, must result in a block aligned byte count.</param>
        /// <param name="format">PCM format of the serialized data.</param>
        public void Fill<TBuffer>(TBuffer[] buffer, int offset, int count, WaveFormat format)
            where TBuffer : struct
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            // An offset equal to buffer.Length passes here but is rejected by the count check,
            // since no positive count fits.
            if (offset < 0 || offset > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("offset", "Offset is out of range [0, buffer.Length-1]");
            }

            if (count <= 0 || count > buffer.Length - offset)
            {
                throw new ArgumentOutOfRangeException("count", "Count is out of range (0, buffer.Length-offset]");
            }

            // Example: short values with count 512 give 1024 bytes. That byte count is what must
            // be block aligned and becomes Length.
            int valueSize = Unsafe.SizeOf<TBuffer>();
            if (!format.IsAlignedByteSize(count * valueSize))
            {
                throw new ArgumentOutOfRangeException("count", "Count must be block aligned");
            }

            this.CheckBufferState();

            this.UpdateProperties(count * valueSize, format);
            this.InternalFill(buffer, offset, count);
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        public virtual void Dispose()
        {
            LoadableDependenciesManager.Unregister<AudioBuffer>(this);

            // From here State reports Disposed, any Fill throws, and Duration and SampleCount fall
            // back to zero.
            this.isDisposed = true;
            this.Length = 0;
            this.Format = null;
        }

        /// <summary>Copies PCM data from the designated stream into the buffer.</summary>
        /// <param name="stream">PCM stream to read.</param>
        /// <param name="bufferSize">Size in bytes to read, must be block aligned.</param>
        /// <returns>Task containing the PCM data stored in the buffer</returns>
        protected abstract Task InternalFillAsync(Stream stream, int bufferSize);

        /// <summary>Copies PCM data from the designated stream into the buffer.</summary>
        /// <param name="stream">PCM stream to read.</param>
        /// <param name="bufferSize">Size in bytes to read, must be block aligned.</param>
        protected abstract void InternalFill(Stream stream, int bufferSize);

        /// <summary>Copies PCM data from the designated device into the buffer.</summary>
        /// <typeparam name="TBuffer">PCM buffer type i.e. byte array when each value is 1 byte.</typeparam>
        /// <param name="buffer">PCM buffer.</param>
        /// <param name="offset">Starting position in the array at which to start reading values.</param>
        /// <param name="count">Number of values to read in the buffer, must result in a block aligned byte count.</param>
        protected abstract void InternalFill<TBuffer>(TBuffer[] buffer, int offset, int count)
            where TBuffer : struct;

        /// <summary>
        /// Fill is allowed only while the buffer is neither queued nor disposed.
        /// </summary>
        private void CheckBufferState()
        {
            if (this.State != AudioBufferStates.Unused)
            {
                throw new InvalidOperationException(string.Format(
                    "An {0} can only be changed or disposed while unused. Current state: {1}.",
                    nameof(AudioBuffer),
                    this.State));
            }
        }

        private void UpdateProperties(int bufferSize, WaveFormat format)
        {
            this.Length = bufferSize;
            this.Format = format;
        }

        /// <summary>
        /// Invalidates the specified new instance.
        /// </summary>
        /// <param name="newInstance">The new instance.</param>
        public void Invalidate(ILoadable newInstance)
        {
            // Does nothing when no handler is subscribed.
            this.Invalidated?.Invoke(this, newInstance);
        }
    }
}
