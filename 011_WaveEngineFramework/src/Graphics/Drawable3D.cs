using System.Runtime.Serialization;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// A drawable of the 3D world, drawn by the 3D cameras.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract class Drawable3D : Drawable
    {
        /// <summary>
        /// Instances counter, used for the default names.
        /// </summary>
        private static int instances;

        /// <summary>
        /// Initializes a new instance of the <see cref="Drawable3D"/> class, drawn in the opaque
        /// layer.
        /// </summary>
        protected Drawable3D()
            : this("Drawable3D" + instances)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Drawable3D"/> class, drawn in the opaque
        /// layer.
        /// </summary>
        /// <param name="name">The name.</param>
        protected Drawable3D(string name)
            : base(name, DefaultLayers.Opaque)
        {
            instances++;
        }
    }
}
