using System.Collections.Generic;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Sorts the render commands of a layer, given by index, from the farthest ZOrder to the
    /// nearest, so blended surfaces are composed in order. Commands of equal ZOrder are grouped
    /// by material.
    /// </summary>
    internal class ZOrderBackToFrontComparer : IComparer<int>
    {
        /// <summary>
        /// The layer whose commands are sorted.
        /// </summary>
        private RenderLayer layer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZOrderBackToFrontComparer"/> class.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public ZOrderBackToFrontComparer(RenderLayer layer)
        {
            this.layer = layer;
        }

        /// <summary>
        /// Compares two render commands by index.
        /// </summary>
        /// <param name="x">The first index.</param>
        /// <param name="y">The second index.</param>
        /// <returns>A negative value when x draws first.</returns>
        public int Compare(int x, int y)
        {
            float zOrderX = this.layer.RenderCommands[x].ZOrder;
            float zOrderY = this.layer.RenderCommands[y].ZOrder;
            if (zOrderX > zOrderY)
            {
                return -1;
            }
            else if (zOrderX < zOrderY)
            {
                return 1;
            }

            return ZOrderFrontToBackComparer.CompareMaterials(this.layer.RenderCommands[x].Material, this.layer.RenderCommands[y].Material);
        }
    }

    /// <summary>
    /// Sorts the render commands of a layer, given by index, from the nearest ZOrder to the
    /// farthest, so nearer opaque surfaces reject hidden ones early. Commands of equal ZOrder
    /// are grouped by material.
    /// </summary>
    internal class ZOrderFrontToBackComparer : IComparer<int>
    {
        /// <summary>
        /// The layer whose commands are sorted.
        /// </summary>
        private RenderLayer layer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZOrderFrontToBackComparer"/> class.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public ZOrderFrontToBackComparer(RenderLayer layer)
        {
            this.layer = layer;
        }

        /// <summary>
        /// Compares two render commands by index.
        /// </summary>
        /// <param name="x">The first index.</param>
        /// <param name="y">The second index.</param>
        /// <returns>A negative value when x draws first.</returns>
        public int Compare(int x, int y)
        {
            float zOrderX = this.layer.RenderCommands[x].ZOrder;
            float zOrderY = this.layer.RenderCommands[y].ZOrder;
            if (zOrderX < zOrderY)
            {
                return -1;
            }
            else if (zOrderX > zOrderY)
            {
                return 1;
            }

            return CompareMaterials(this.layer.RenderCommands[x].Material, this.layer.RenderCommands[y].Material);
        }

        /// <summary>
        /// Orders two materials by hash, so commands of one material sit next to each other.
        /// </summary>
        /// <param name="materialX">The first material.</param>
        /// <param name="materialY">The second material.</param>
        /// <returns>The order of the materials.</returns>
        internal static int CompareMaterials(Material materialX, Material materialY)
        {
            int hashMaterialX = materialX != null ? materialX.GetHashCode() : 0;
            int hashMaterialY = materialY != null ? materialY.GetHashCode() : 0;
            return hashMaterialX.CompareTo(hashMaterialY);
        }
    }
}
