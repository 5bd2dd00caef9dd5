namespace WaveEngine.Components.Particles
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// A 3D particle system: particles in world units, emitted at the entity's 3D position; a 3D
    /// particle renderer draws them.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Particles")]
    public class ParticleSystem3D : ParticleSystemBase
    {
        /// <summary>
        /// The transform.
        /// </summary>
        [RequiredComponent(false)]
        protected Transform3D transform;

        /// <summary>
        /// Gets or sets the initial velocity of a particle, in units a second.
        /// </summary>
        [DataMember]
        public Vector3 InitialVelocity { get; set; }

        /// <summary>
        /// Gets or sets the largest change to the initial velocity on each axis, either way.
        /// </summary>
        [DataMember]
        public Vector3 VelocitySpread { get; set; }

        /// <summary>
        /// Gets or sets the acceleration of the particles, in units a second squared.
        /// </summary>
        [DataMember]
        public Vector3 Gravity { get; set; }

        /// <inheritdoc/>
        protected override Vector3 EmitterPosition
        {
            get { return this.transform.Position; }
        }

        /// <inheritdoc/>
        protected override Vector3 Velocity
        {
            get { return this.InitialVelocity; }
        }

        /// <inheritdoc/>
        protected override Vector3 Spread
        {
            get { return this.VelocitySpread; }
        }

        /// <inheritdoc/>
        protected override Vector3 Acceleration
        {
            get { return this.Gravity; }
        }

        /// <summary>
        /// Sets the default values: an upward fountain of particles a fifth of a unit wide that
        /// fall back.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Size = 0.2f;
            this.InitialVelocity = new Vector3(0, 3, 0);
            this.VelocitySpread = new Vector3(0.7f, 0.5f, 0.7f);
            this.Gravity = new Vector3(0, -2, 0);
        }
    }
}
