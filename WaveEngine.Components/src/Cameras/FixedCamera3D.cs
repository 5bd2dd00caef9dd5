namespace WaveEngine.Components.Cameras
{
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// An entity holding a 3D camera placed at a position and looking at a point.
    /// </summary>
    public class FixedCamera3D : BaseDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedCamera3D"/> class.
        /// </summary>
        /// <param name="name">The entity name.</param>
        /// <param name="position">The camera position.</param>
        /// <param name="lookAt">The point the camera looks at.</param>
        public FixedCamera3D(string name, Vector3 position, Vector3 lookAt)
        {
            this.entity = new Entity(name)
                .AddComponent(new Transform3D() { Position = position })
                .AddComponent(new Camera3D());
            this.entity.FindComponent<Transform3D>().LookAt(lookAt);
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
        /// Gets or sets the vertical field of view, in radians.
        /// </summary>
        public float FieldOfView
        {
            get { return this.Camera.FieldOfView; }
            set { this.Camera.FieldOfView = value; }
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
        private Camera3D Camera
        {
            get { return this.entity.FindComponent<Camera3D>(false); }
        }
    }
}
