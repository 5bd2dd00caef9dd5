/*
 * Orders billboard indices for sorting, so the queued entries themselves never move. Each call
 * looks up both indices in the batch's BillboardQueue, BillboardTextures and SamplerModes, which
 * share one index, while holding the queue's lock. Entries with greater Depth come first, and
 * equal depths fall back to texture handle and then sampler filter.
 */
using System.Collections.Generic;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// A specific comparer to sort an array from back to front by the element pointed by the indices.
    /// </summary>
    internal class BillboardComparer : IComparer<int>
    {
        BillboardBatch billboardBatch;

        public BillboardComparer(BillboardBatch billboardBatch)
        {
            this.billboardBatch = billboardBatch;
        }

        public int Compare(int x, int y)
        {
            // Each comparison takes and releases the lock on its own, so the queue is locked once
            // per comparison rather than for the whole sort.
            lock (this.billboardBatch.BillboardQueue)
            {
                float depthX = this.billboardBatch.BillboardQueue[x].Depth;
                float depthY = this.billboardBatch.BillboardQueue[y].Depth;
                if (depthX > depthY)
                {
                    return -1;
                }
                else if (depthX < depthY)
                {
                    return 1;
                }
                // Ties on depth are ordered by descending texture handle, which puts entries with
                // the same depth and texture next to each other. The filter then splits those runs
                // further.
                uint textureHandleX = this.billboardBatch.BillboardTextures[x].TextureHandle;
                uint textureHandleY = this.billboardBatch.BillboardTextures[y].TextureHandle;
                if (textureHandleX > textureHandleY)
                {
                    return -1;
                }
                else if (textureHandleX < textureHandleY)
                {
                    return 1;
                }
                TextureFilter textureFilterX = this.billboardBatch.SamplerModes[x].Filter;
                TextureFilter textureFilterY = this.billboardBatch.SamplerModes[y].Filter;
                if (textureFilterX > textureFilterY)
                {
                    return -1;
                }
                else if (textureFilterX < textureFilterY)
                {
                    return 1;
                }
                return 0;
            }
        }
    }
}
