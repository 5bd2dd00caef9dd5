using System.Runtime.Serialization;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// A drawable of the user interface, drawn over the cameras on the whole screen.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract class DrawableGUI : Drawable
    {
        /// <summary>
        /// Instances counter, used for the default names.
        /// </summary>
        private static int instances;

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawableGUI"/> class, drawn in the GUI
        /// layer.
        /// </summary>
        protected DrawableGUI()
            : this("DrawableGUI" + instances, DefaultLayers.GUI)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawableGUI"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="layerId">The id of the render layer.</param>
        protected DrawableGUI(string name, int layerId)
            : base(name, layerId)
        {
            instances++;
        }
    }
}
