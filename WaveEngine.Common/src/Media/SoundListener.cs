using WaveEngine.Common.Math;

namespace WaveEngine.Common.Media
{
    /// <summary>
    /// Listener of 3D sounds.
    /// </summary>
    public class SoundListener
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoundListener"/> class.
        /// </summary>
        public SoundListener()
        {
            this.WorldTransform = Matrix.Identity;
        }

        /// <summary>
        /// Gets or sets the world transform; it gives the position and the forward and up
        /// directions of the listener.
        /// </summary>
        public Matrix WorldTransform { get; set; }

        /// <summary>
        /// Gets or sets the velocity.
        /// </summary>
        public Vector3 Velocity { get; set; }
    }
}
