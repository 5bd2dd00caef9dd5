/*
 * Collects mipmap levels in order into unmanaged DataStreams and exposes one DataRectangle per
 * level that points at that memory. AddLevel must be called exactly as many times as the count
 * given at construction before Rectangles can be read.
 */
using System;
using SharpDX;

namespace WaveEngine.DirectX
{
    class MipmapChain : IDisposable
    {
        private DataStream[] streams;
        private DataRectangle[] rectangles;

        private int currentIndex;

        public DataRectangle[] Rectangles
        {
            get
            {
                // With a count of 3, reading this after only two AddLevel calls throws.
                if (this.currentIndex < this.rectangles.Length)
                {
                    throw new InvalidOperationException("Mipmap chain hasn't been fully created.");
                }

                return this.rectangles;
            }
        }

        public MipmapChain(int mipmapCount)
        {
            this.streams = new DataStream[mipmapCount];
            this.rectangles = new DataRectangle[mipmapCount];
            this.currentIndex = 0;
        }

        public void AddLevel(byte[] data, int pitch)
        {
            if (this.currentIndex >= this.streams.Length)
            {
                throw new InvalidOperationException("Level count exceeds initial array size.");
            }

            // The bytes are copied, so the caller's array may be reused. The rectangle stays valid
            // only until Dispose frees the stream.
            this.streams[this.currentIndex] = new DataStream(data.Length, true, true);
            this.streams[this.currentIndex].Write(data, 0, data.Length);
            this.rectangles[this.currentIndex] = new DataRectangle(streams[this.currentIndex].DataPointer, pitch);
            this.currentIndex++;
        }

        public void Dispose()
        {
            if (this.streams != null)
            {
                for (int i = 0; i < this.streams.Length; i++)
                {
                    if (this.streams[i] != null)
                    {
                        this.streams[i].Dispose();
                    }
                }
            }
        }
    }
}
