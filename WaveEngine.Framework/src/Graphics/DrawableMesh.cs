using System;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Structure used to draw a drawable mesh
    /// </summary>
    internal struct DrawableMesh
    {
        /// <summary>
        /// The index
        /// </summary>
        public int Index;

        /// <summary>
        /// The drawable
        /// </summary>
        public Drawable Drawable;

    }
}
