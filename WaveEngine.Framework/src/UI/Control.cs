namespace WaveEngine.Framework.UI
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Math;

    /// <summary>
    /// Base of the user interface components. The layout service measures each control against
    /// the virtual screen and then arranges it in it, whenever the screen size changes and when
    /// a scene starts.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.UI")]
    public abstract class Control : Component
    {
        /// <summary>
        /// Gets or sets the horizontal alignment of the control in the space it is arranged in.
        /// </summary>
        [DataMember]
        public HorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>
        /// Gets or sets the vertical alignment of the control in the space it is arranged in.
        /// </summary>
        [DataMember]
        public VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Works out the size the control wants within the available size.
        /// </summary>
        /// <param name="availableSize">The available size.</param>
        public abstract void Measure(Vector2 availableSize);

        /// <summary>
        /// Places the control in its final space, by its alignments.
        /// </summary>
        /// <param name="finalSize">The space given to the control.</param>
        public abstract void Arrange(RectangleF finalSize);
    }
}
