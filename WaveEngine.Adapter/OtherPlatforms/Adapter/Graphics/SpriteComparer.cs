/*
 * Orders sprite-queue indices so that deeper sprites sort first, and sprites at equal depth are
 * grouped by descending texture hash code. SpriteQueue and SpriteTextures are read at the same
 * index, so both must line up.
 */
using System.Collections.Generic;

namespace WaveEngine.Adapter.Graphics
{
    using System.Collections;

    class SpriteComparer : IComparer<int>
    {
        private Graphics parent;

        public SpriteComparer(Graphics parent)
        {
            this.parent = parent;
        }

        public int Compare(int x, int y)
        {
            // Sort per queue index by depth first, then by texture hash within the same depth.
            float d1 = parent.SpriteQueue[x].Depth;
            float d2 = parent.SpriteQueue[y].Depth;
            if (d1 != d2)
            {
                // Descending depth, e.g. x at 0.8 and y at 0.2 returns -1, so x sorts first.
                return d1 > d2 ? -1 : 1;
            }

            int f1 = parent.SpriteTextures[x].GetHashCode();
            int f2 = parent.SpriteTextures[y].GetHashCode();

            if (f1 > f2)
            {
                return -1;
            }
            else if (f1 < f2)
            {
                return 1;
            }
            else
            {
                // Equal hash codes give 0.
                return 0;
            }
        }
    }
}
