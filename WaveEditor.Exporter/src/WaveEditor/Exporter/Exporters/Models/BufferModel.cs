/*
 * Wraps a byte array and pins it with a GC handle, so BufferPtr stays a fixed address for
 * pointer-based readers until Dispose frees the handle.
 */
using System;
using System.Runtime.InteropServices;
using WaveEditor.Exporter.Utils;

namespace WaveEditor.Exporter.Exporters.Models
{
    public class BufferModel : IDisposable
    {
        private byte[] bufferBytes;
        private GCHandle bufferGCHandle;
        public IntPtr BufferPtr { get; private set; }
        public int BufferSize
        {
            get
            {
                return this.bufferBytes.Length;
            }
        }

        public byte[] BufferBytes
        {
            get
            {
                return bufferBytes;
            }
        }

        public BufferModel(byte[] bufferBytes)
        {
            this.bufferBytes = bufferBytes;

            // Pinning stops the garbage collector from moving the array, which would leave
            // BufferPtr pointing at stale memory.
            this.bufferGCHandle = GCHandle.Alloc(this.bufferBytes, GCHandleType.Pinned);
            this.BufferPtr = Marshal.UnsafeAddrOfPinnedArrayElement(this.bufferBytes, 0);
        }

        public void Dispose()
        {
            // BufferPtr is cleared before the pin is released.
            this.BufferPtr = IntPtr.Zero;
            this.bufferGCHandle.Free();
            this.bufferBytes = null;
        }
    }
}
