namespace WaveEngine.Components.Cameras
{
    using WaveEngine.Common.Math;

    /// <summary>
    /// The fixed 3D camera of a view scene, such as the editor's orientation cube, drawn into its
    /// own render target.
    /// </summary>
    public class ViewCamera3D : FixedCamera3D
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewCamera3D"/> class.
        /// </summary>
        /// <param name="name">The entity name.</param>
        /// <param name="position">The camera position.</param>
        /// <param name="lookAt">The point the camera looks at.</param>
        public ViewCamera3D(string name, Vector3 position, Vector3 lookAt)
            : base(name, position, lookAt)
        {
        }
    }
}
