namespace WaveEngine.Components.Cameras
{
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// An entity holding a 3D camera placed at a position and looking at a point, that the
    /// keyboard and the mouse move while the game runs (<see cref="FreeCamera3DBehavior"/>).
    /// </summary>
    public class FreeCamera3D : BaseDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FreeCamera3D"/> class.
        /// </summary>
        /// <param name="name">The entity name.</param>
        /// <param name="position">The camera position.</param>
        /// <param name="lookAt">The point the camera looks at.</param>
        public FreeCamera3D(string name, Vector3 position, Vector3 lookAt)
        {
            this.entity = new Entity(name)
                .AddComponent(new Transform3D() { Position = position })
                .AddComponent(new Camera3D())
                .AddComponent(new FreeCamera3DBehavior());
            this.entity.FindComponent<Transform3D>().LookAt(lookAt);
        }
    }
}
