/*
 * Index comparers for sorting sprite and billboard queues by depth without moving the queued
 * entries. Each Compare locks the batch's queue, reads both entries' Depth and, on a tie, falls
 * back to secondary keys: the material hash code for sprites, or the texture handle and then the
 * sampler filter for billboards. SpriteComparer puts greater depth first, while the two Inverse
 * comparers put smaller depth first. The secondary keys stay descending in all of them.
 */
using System.Collections.Generic;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// A specific comparer to sort an array from back to front by the element pointed by the indices.
    /// </summary>
    internal class SpriteComparer : IComparer<int>
    {
        SpriteBatch spriteBatch;

        public SpriteComparer(SpriteBatch spriteBatch)
        {
            this.spriteBatch = spriteBatch;
        }

        public int Compare(int x, int y)
        {
            // Each comparison locks the queue separately while it reads the two entries.
            lock (this.spriteBatch.SpriteQueue)
            {
                float depthX = this.spriteBatch.SpriteQueue[x].Depth;
                float depthY = this.spriteBatch.SpriteQueue[y].Depth;
                if (depthX > depthY)
                {
                    return -1;
                }
                else if (depthX < depthY)
                {
                    return 1;
                }
                Material materialX = this.spriteBatch.SpriteMaterials[x];
                Material materialY = this.spriteBatch.SpriteMaterials[y];
                // A missing material counts as hash 0, so sprites without one compare equal to
                // each other on this key.
                int hashMaterialX = materialX != null ? materialX.GetHashCode() : 0;
                int hashMaterialY = materialY != null ? materialY.GetHashCode() : 0;
                // Sprites at equal depth whose materials give equal hash codes end up next to each
                // other, with higher hashes first.
                if (hashMaterialX > hashMaterialY)
                {
                    return -1;
                }
                else if (hashMaterialX < hashMaterialY)
                {
                    return 1;
                }
                return 0;
            }
        }
    }

    /// <summary>
    /// A specific comparer to sort an array from front to back by the element pointed by the indices.
    /// This comparer is used when a pipeline has the flag sortObjects to true.
    /// </summary>
    internal class BillboardComparerInverse : IComparer<int>
    {
        BillboardBatch billboardBatch;

        public BillboardComparerInverse(BillboardBatch billboardBatch)
        {
            this.billboardBatch = billboardBatch;
        }

        public int Compare(int x, int y)
        {
            // Para acceder a la queue
            lock (this.billboardBatch.BillboardQueue)
            {
                float depthX = this.billboardBatch.BillboardQueue[x].Depth;
                float depthY = this.billboardBatch.BillboardQueue[y].Depth;
                // This is the reverse of BillboardComparer: smaller depth sorts first. For
                // example, depths 0.2 for x and 0.8 for y return -1, placing x before y.
                if (depthX < depthY)
                {
                    return -1;
                }
                else if (depthX > depthY)
                {
                    return 1;
                }
                uint textureHandleX = this.billboardBatch.BillboardTextures[x].TextureHandle;
                uint textureHandleY = this.billboardBatch.BillboardTextures[y].TextureHandle;
                // The texture and filter tie-breaks stay descending, as in BillboardComparer, so
                // only the depth direction changes.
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

    /// <summary>
    /// Compara los objetos de la cola de Sprites de adelante a atrás. Este comparador es usado cuando
    /// el pipeline SpriteBatch tiene el flag sortObjects a verdadero
    /// </summary>
    internal class SpriteComparerInverse : IComparer<int>
    {
        SpriteBatch spriteBatch;

        public SpriteComparerInverse(SpriteBatch spriteBatch)
        {
            this.spriteBatch = spriteBatch;
        }

        public int Compare(int x, int y)
        {
            lock (this.spriteBatch.SpriteQueue)
            {
                float depthX = this.spriteBatch.SpriteQueue[x].Depth;
                float depthY = this.spriteBatch.SpriteQueue[y].Depth;
                // Smaller depth sorts first here, the reverse of SpriteComparer. For example,
                // depths 0.1 for x and 0.5 for y return -1.
                if (depthX < depthY)
                {
                    return -1;
                }
                else if (depthX > depthY)
                {
                    return 1;
                }
                // This null-conditional form applies the same rule as SpriteComparer: a missing
                // material yields hash 0. Equal hashes still group together, with higher values
                // first.
                int hashMaterialX = this.spriteBatch.SpriteMaterials[x]?.GetHashCode() ?? 0;
                int hashMaterialY = this.spriteBatch.SpriteMaterials[y]?.GetHashCode() ?? 0;
                if (hashMaterialX > hashMaterialY)
                {
                    return -1;
                }
                else if (hashMaterialX < hashMaterialY)
                {
                    return 1;
                }
                return 0;
            }
        }
    }
}
