using WaveEngine.Common.Math;

namespace WaveEngine.Common.Media
{
    /// <summary>
    /// Source of a 3D sound.
    /// </summary>
    public class SoundEmitter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoundEmitter"/> class.
        /// </summary>
        public SoundEmitter()
        {
            this.WorldTransform = Matrix.Identity;
            this.DopplerScale = 1;
            this.DistanceScale = 1;
        }

        /// <summary>
        /// Gets or sets the world transform; its translation is the position of the sound.
        /// </summary>
        public Matrix WorldTransform { get; set; }

        /// <summary>
        /// Gets or sets the velocity.
        /// </summary>
        public Vector3 Velocity { get; set; }

        /// <summary>
        /// Gets or sets the Doppler factor.
        /// </summary>
        public float DopplerScale { get; set; }

        /// <summary>
        /// Gets or sets the distance within which the sound is not attenuated.
        /// </summary>
        public float DistanceScale { get; set; }
    }
}
