namespace WaveEngine.Components.Cameras
{
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// An entity holding a 2D camera that stays where it is put.
    /// </summary>
    public class FixedCamera2D : BaseDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedCamera2D"/> class, centred on the
        /// screen (or the virtual screen), so the world's origin is the top left corner.
        /// </summary>
        /// <param name="name">The entity name.</param>
        public FixedCamera2D(string name)
        {
            this.entity = new Entity(name)
                .AddComponent(new Transform2D())
                .AddComponent(new Camera2D());
            this.Camera.CenterScreen();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedCamera2D"/> class, looking at a
        /// world position, which shows at the centre of the screen.
        /// </summary>
        /// <param name="name">The entity name.</param>
        /// <param name="position">The world position.</param>
        public FixedCamera2D(string name, Vector2 position)
        {
            this.entity = new Entity(name)
                .AddComponent(new Transform2D() { Position = position })
                .AddComponent(new Camera2D());
        }

        /// <summary>
        /// Gets or sets the background colour.
        /// </summary>
        public Color BackgroundColor
        {
            get { return this.Camera.BackgroundColor; }
            set { this.Camera.BackgroundColor = value; }
        }

        /// <summary>
        /// Gets or sets what is cleared before drawing.
        /// </summary>
        public ClearFlags ClearFlags
        {
            get { return this.Camera.ClearFlags; }
            set { this.Camera.ClearFlags = value; }
        }

        /// <summary>
        /// Gets or sets the order of the camera among the scene's cameras.
        /// </summary>
        public float CameraOrder
        {
            get { return this.Camera.CameraOrder; }
            set { this.Camera.CameraOrder = value; }
        }

        /// <summary>
        /// Gets or sets the render target, or null for the screen.
        /// </summary>
        public RenderTarget RenderTarget
        {
            get { return this.Camera.RenderTarget; }
            set { this.Camera.RenderTarget = value; }
        }

        /// <summary>
        /// Gets the camera of the entity.
        /// </summary>
        private Camera2D Camera
        {
            get { return this.entity.FindComponent<Camera2D>(); }
        }
    }
}
