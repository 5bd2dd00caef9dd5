using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Audio
{
    /// <summary>
    /// Audio listener to listen the 3D sound effects.
    /// </summary>
    public abstract class AudioListener
    {
        private Matrix worldTransform;
        private Vector3 velocity;
        private float dopplerFactor;

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioListener"/> class
        /// </summary>
        public AudioListener()
        {
            // Fields are set directly, so the Update callbacks never see these defaults.
            this.worldTransform = Matrix.Identity;
            this.velocity = Vector3.Zero;
            this.dopplerFactor = 1.0f;
        }

        /// <summary>
        /// Gets or sets the world position and orientation of the listener.
        /// </summary>
        public Matrix WorldTransform
        {
            get
            {
                return this.worldTransform;
            }

            set
            {
                this.worldTransform = value;
                // The stored field is passed by reference. Whatever the callee writes through it
                // is what the getter returns.
                this.UpdateWorldTransform(ref this.worldTransform);
            }
        }

        /// <summary>
        /// Gets or sets the velocity of the listener for doppler pitch shifting.
        /// </summary>
        public Vector3 Velocity
        {
            get
            {
                return this.velocity;
            }

            set
            {
                this.velocity = value;
                // The stored field is passed by reference. Whatever the callee writes through it
                // is what the getter returns.
                this.UpdateVelocity(ref this.velocity);
            }
        }

        /// <summary>
        /// Gets or sets the multiple that is applied to doppler shifts for all sounds. Values higher than 1.0f
        /// amplify the doppler shift, lowers than 1.0f will attenuate it and zero will disable all doppler effects.
        /// The resulting doppler effect is defined as DopplerFactor/SpeedOfSound
        /// </summary>
        public float DopplerFactor
        {
            get
            {
                return this.dopplerFactor;
            }

            set
            {
                // The sign is dropped (-0.5 stores 0.5), so the implementation only receives zero
                // or positive values.
                this.dopplerFactor = global::System.Math.Abs(value);
                this.UpdateDopplerFactor(this.dopplerFactor);
            }
        }

        /// <summary>
        /// Called when the world matrix changes.
        /// </summary>
        /// <param name="worldTransform">The world transform.</param>
        protected abstract void UpdateWorldTransform(ref Matrix worldTransform);

        /// <summary>
        /// Called when the velocity changes.
        /// </summary>
        /// <param name="velocity">The velocity.</param>
        protected abstract void UpdateVelocity(ref Vector3 velocity);

        /// <summary>
        /// Called when the doppler factor changes.
        /// </summary>
        /// <param name="dopplerFactor">The doppler factor.</param>
        protected abstract void UpdateDopplerFactor(float dopplerFactor);
    }
}
