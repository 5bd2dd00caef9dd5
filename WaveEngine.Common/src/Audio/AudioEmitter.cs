using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Audio
{
    /// <summary>
    /// Audio emitter for 3D effects.
    /// </summary>
    public class AudioEmitter
    {
        private float distanceScaleFactor;
        private float coneInnerAngle;
        private float coneOuterAngle;
        private float coneOuterVolume;

        /// <summary>
        /// World position and orientation.
        /// </summary>
        public Matrix WorldTransform;

        /// <summary>
        /// Velocity for doppler pitch shifting.
        /// </summary>
        public Vector3 Velocity;

        /// <summary>
        /// Gets or sets the distance factor multiply to attenuate or amplify relative positions between emitters and listeners.
        /// </summary>
        public float DistanceScaleFactor
        {
            get
            {
                return this.distanceScaleFactor;
            }

            set
            {
                // The sign is dropped: -2 stores 2.
                this.distanceScaleFactor = global::System.Math.Abs(value);
            }
        }

        /// <summary>
        /// Gets or sets the radians around the cone direction (Z axis) at which the volume remains at the source volume
        /// with no attenuation. Zero to disable emitter cone angles.
        /// </summary>
        public float ConeInnerAngle
        {
            get
            {
                return this.coneInnerAngle;
            }

            set
            {
                // Clamped to [0, 2π]. Raising inner above outer pushes outer up to match, so inner
                // never exceeds outer. Example: outer 1, set inner 2, both become 2.
                this.coneInnerAngle = MathHelper.Clamp(value, 0, 6.283185f);
                this.coneOuterAngle = MathHelper.Max(this.coneInnerAngle, this.coneOuterAngle);
            }
        }

        /// <summary>
        /// Gets or sets the radians around the cone direction (Z axis) at which the volume is at <see cref="ConeOuterVolume"/>
        /// and no further attenuation is applied. Zero to disable emitter cone angles.
        /// </summary>
        public float ConeOuterAngle
        {
            get
            {
                return this.coneOuterAngle;
            }

            set
            {
                this.coneOuterAngle = MathHelper.Clamp(value, 0, 6.283185f);
                // Lowering outer below inner pulls inner down with it. When both angles are set,
                // the later assignment decides the pair.
                this.coneInnerAngle = MathHelper.Min(this.coneInnerAngle, this.coneOuterAngle);
            }
        }

        /// <summary>
        /// Gets or sets the volume of the emitter when attenuated to its outmost cone angle, i.e. <see cref="ConeOuterAngle"/>.
        /// </summary>
        public float ConeOuterVolume
        {
            get
            {
                return this.coneOuterVolume;
            }

            set
            {
                // Clamped to [0, 1].
                this.coneOuterVolume = MathHelper.Clamp(value, 0, 1);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioEmitter"/> class.
        /// </summary>
        public AudioEmitter()
        {
            this.WorldTransform = Matrix.Identity;
            this.Velocity = Vector3.Zero;
            this.distanceScaleFactor = 1.0f;
            // Both angles start at a full circle, so there is no cone attenuation. ConeOuterVolume
            // 0 only matters once the angles are narrowed.
            this.coneInnerAngle = 6.283185f;
            this.coneOuterAngle = 6.283185f;
            this.coneOuterVolume = 0.0f;
        }
    }
}
