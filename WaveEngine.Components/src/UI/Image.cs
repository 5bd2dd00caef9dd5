namespace WaveEngine.Components.UI
{
    using WaveEngine.Common.Graphics;
    using WaveEngine.Components.Graphics2D;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.UI;

    /// <summary>
    /// An image of the user interface: a texture (or render target) at its own size, placed in
    /// the screen by its alignments.
    /// </summary>
    public class Image : BaseDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="name">The entity name.</param>
        /// <param name="texture">The texture.</param>
        public Image(string name, Texture texture)
        {
            this.entity = new Entity(name)
                .AddComponent(new Transform2D())
                .AddComponent(new Sprite(texture))
                .AddComponent(new SpriteRenderer(DefaultLayers.GUI))
                .AddComponent(new ImageControl());
        }

        /// <summary>
        /// Gets or sets the horizontal alignment in the screen.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment
        {
            get { return this.Control.HorizontalAlignment; }
            set { this.Control.HorizontalAlignment = value; }
        }

        /// <summary>
        /// Gets or sets the vertical alignment in the screen.
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get { return this.Control.VerticalAlignment; }
            set { this.Control.VerticalAlignment = value; }
        }

        /// <summary>
        /// Gets the control that places the image.
        /// </summary>
        private ImageControl Control
        {
            get { return this.entity.FindComponent<ImageControl>(); }
        }
    }
}
