namespace WaveEngine.Components.Particles
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// A 2D particle system: particles in pixels, emitted at the entity's 2D position; a 2D
    /// particle renderer draws them.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Particles")]
    public class ParticleSystem2D : ParticleSystemBase
    {
        /// <summary>
        /// The transform.
        /// </summary>
        [RequiredComponent(false)]
        protected Transform2D transform;

        /// <summary>
        /// Gets or sets the initial velocity of a particle, in pixels a second.
        /// </summary>
        [DataMember]
        public Vector2 InitialVelocity { get; set; }

        /// <summary>
        /// Gets or sets the largest change to the initial velocity on each axis, either way.
        /// </summary>
        [DataMember]
        public Vector2 VelocitySpread { get; set; }

        /// <summary>
        /// Gets or sets the acceleration of the particles, in pixels a second squared.
        /// </summary>
        [DataMember]
        public Vector2 Gravity { get; set; }

        /// <inheritdoc/>
        protected override Vector3 EmitterPosition
        {
            get { return new Vector3(this.transform.Position.X, this.transform.Position.Y, 0); }
        }

        /// <inheritdoc/>
        protected override Vector3 Velocity
        {
            get { return new Vector3(this.InitialVelocity.X, this.InitialVelocity.Y, 0); }
        }

        /// <inheritdoc/>
        protected override Vector3 Spread
        {
            get { return new Vector3(this.VelocitySpread.X, this.VelocitySpread.Y, 0); }
        }

        /// <inheritdoc/>
        protected override Vector3 Acceleration
        {
            get { return new Vector3(this.Gravity.X, this.Gravity.Y, 0); }
        }

        /// <summary>
        /// Sets the default values: an upward fountain of 8-pixel particles that fall back.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Size = 8;
            this.InitialVelocity = new Vector2(0, -150);
            this.VelocitySpread = new Vector2(50, 30);
            this.Gravity = new Vector2(0, 100);
        }
    }
}
