/*
 * Collects the pixel data of each mipmap level in separate buffers and exposes them as
 * DataRectangle entries. Call AddLevel in order until the count given to the constructor is
 * reached; only then can Rectangles be read. Dispose frees the buffers, so the rectangles must be
 * used before that.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using WaveEngineWP.Adapter.Graphics;

namespace WaveEngineWP.Adapter.Graphics
{
    internal class MipmapChain : IDisposable
    {
        private DataStream[] streams;
        private DataRectangle[] rectangles;
        private int currentIndex;

        public DataRectangle[] Rectangles
        {
            get
            {
                // With a count of 3 and two levels added, currentIndex is 2 and this throws. A
                // count of 0 returns an empty array at once.
                if (currentIndex < this.rectangles.Length)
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

            // Each level gets its own readable and writable stream sized to the data. The
            // rectangle keeps a raw pointer into that stream, together with the row pitch the
            // caller supplies.
            this.streams[this.currentIndex] = new DataStream(data.Length, true, true);
            this.streams[this.currentIndex].Write(data, 0, data.Length);
            this.rectangles[this.currentIndex] = new DataRectangle(
                this.streams[this.currentIndex].DataPointer, pitch);
            this.currentIndex++;
        }

        public void Dispose()
        {
            if (this.streams != null)
            {
                for (int i = 0; i < this.streams.Length; i++)
                {
                    // The null check covers levels that were never added.
                    if (this.streams[i] != null)
                    {
                        this.streams[i].Dispose();
                    }
                }
            }
        }
    }
}
