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
            // Sort key per queue index: (depth + 1) * 1000 plus the texture hash, so depth 1 with
            // hash 5 gives 2005.
            float f1 = (parent.SpriteQueue[x].Depth + 1) * 1000 + parent.SpriteTextures[x].GetHashCode();
            float f2 = (parent.SpriteQueue[y].Depth + 1) * 1000 + parent.SpriteTextures[y].GetHashCode();

            // Larger keys sort first, giving a descending order.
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
                return 0;
            }
        }
    }
}
