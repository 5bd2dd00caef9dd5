namespace WaveEngine.Components.Cameras
{
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// An entity holding a 2D camera, centred on the screen as <see cref="FixedCamera2D"/> is,
    /// that the keyboard and the mouse pan and zoom while the game runs
    /// (<see cref="FreeCamera2DBehavior"/>).
    /// </summary>
    public class FreeCamera2D : BaseDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FreeCamera2D"/> class.
        /// </summary>
        /// <param name="name">The entity name.</param>
        public FreeCamera2D(string name)
        {
            this.entity = new Entity(name)
                .AddComponent(new Transform2D())
                .AddComponent(new Camera2D())
                .AddComponent(new FreeCamera2DBehavior());
            this.entity.FindComponent<Camera2D>().CenterScreen();
        }
    }
}
