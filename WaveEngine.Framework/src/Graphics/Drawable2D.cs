using System.Runtime.Serialization;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// A drawable of the 2D world, drawn by the 2D cameras.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract class Drawable2D : Drawable
    {
        /// <summary>
        /// Instances counter, used for the default names.
        /// </summary>
        private static int instances;

        /// <summary>
        /// Initializes a new instance of the <see cref="Drawable2D"/> class, drawn in the alpha
        /// layer.
        /// </summary>
        protected Drawable2D()
            : this("Drawable2D" + instances, DefaultLayers.Alpha)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Drawable2D"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="layerId">The id of the render layer.</param>
        protected Drawable2D(string name, int layerId)
            : base(name, layerId)
        {
            instances++;
        }

        /// <summary>
        /// Refreshes the bounding box before the visibility check, then checks the visibility.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>True if it is to be drawn.</returns>
        internal override bool CheckVisibility(Camera camera)
        {
            this.RefreshBoundingBox();
            return base.CheckVisibility(camera);
        }

        /// <summary>
        /// Releases the resources of the drawable.
        /// </summary>
        /// <param name="disposing">True when called from Dispose.</param>
        protected internal override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Refreshes the bounding box of the drawable.
        /// </summary>
        protected abstract void RefreshBoundingBox();
    }
}
