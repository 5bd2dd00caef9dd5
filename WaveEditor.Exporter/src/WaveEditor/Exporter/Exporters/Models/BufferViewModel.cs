using System;

namespace WaveEditor.Exporter.Exporters.Models
{
    /// <summary>
    /// Buffer View Model
    /// </summary>
    public class BufferViewModel
    {
        /// <summary>
        /// Buffer view start ptr
        /// </summary>
        public IntPtr StartPtr { get; private set; }

        /// <summary>
        /// Buffer view stride
        /// </summary>
        public int? Stride { get; private set; }

        /// <summary>
        /// Buffer model
        /// </summary>
        private BufferModel buffer;

        /// <summary>
        /// Buffer offset
        /// </summary>
        private int bufferOffset;

        /// <summary>
        /// Buffer lenght
        /// </summary>
        private int bufferLength;

        /// <summary>
        /// Gets the buffer offset.
        /// </summary>
        /// <value>
        /// The buffer offset.
        /// </value>
        public int BufferOffset
        {
            get
            {
                return this.bufferOffset;
            }
        }

        /// <summary>
        /// Gets the buffer length.
        /// </summary>
        /// <value>
        /// The buffer length.
        /// </value>
        public int BufferLength
        {
            get
            {
                return this.bufferLength;
            }
        }

        /// <summary>
        /// Gets the buffer.
        /// </summary>
        /// <value>
        /// The buffer.
        /// </value>
        public BufferModel Buffer
        {
            get
            {
                return this.buffer;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BufferViewModel"/> class.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bufferOffset">The buffer offset.</param>
        /// <param name="bufferLength">Length of the buffer.</param>
        /// <param name="bufferStride">The buffer stride.</param>
        public BufferViewModel(BufferModel buffer, int bufferOffset, int bufferLength, int? bufferStride)
        {
            this.buffer = buffer;
            this.bufferOffset = bufferOffset;
            this.bufferLength = bufferLength;
            // A null stride is stored as given and not replaced by a default, so readers of Stride
            // must handle null.
            this.Stride = bufferStride;
            // The start pointer is computed once here. For example, a buffer at 0x1000 with offset
            // 64 gives 0x1040. It will not follow later changes to the buffer's pointer, and a
            // null buffer throws NullReferenceException.
            this.StartPtr = buffer.BufferPtr + bufferOffset;
        }
    }
}
