namespace WaveEngine.Components.Particles
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Resources;

    /// <summary>
    /// What the 2D and 3D particle systems share: each update ages and moves the particles under
    /// gravity, drops those past their life, and emits new ones at the emitter, at the emit rate,
    /// with the initial velocity plus a random part of the spread on each axis.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Particles")]
    public abstract class ParticleSystemBase : Behavior
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// The particles alive.
        /// </summary>
        private List<Particle> particles;

        /// <summary>
        /// The part of a particle owed by the emit rate since the last one.
        /// </summary>
        private float pending;

        /// <summary>
        /// The texture, once loaded, and its path.
        /// </summary>
        private Texture2D texture;

        private string loadedTexturePath;

        /// <summary>
        /// Gets or sets the particles emitted each second.
        /// </summary>
        [DataMember]
        [RenderPropertyAsFInput(0, float.MaxValue)]
        public float EmitRate { get; set; }

        /// <summary>
        /// Gets or sets the life of a particle, in seconds.
        /// </summary>
        [DataMember]
        [RenderPropertyAsFInput(0, float.MaxValue)]
        public float LifeTime { get; set; }

        /// <summary>
        /// Gets or sets the side of a particle's quad.
        /// </summary>
        [DataMember]
        [RenderPropertyAsFInput(0, float.MaxValue)]
        public float Size { get; set; }

        /// <summary>
        /// Gets or sets the colour of a new particle, which fades out over its life.
        /// </summary>
        [DataMember]
        public Color Color { get; set; }

        /// <summary>
        /// Gets or sets the path of the particles' texture; empty for a flat colour.
        /// </summary>
        [DataMember]
        [RenderPropertyAsAsset(AssetType.Texture)]
        public string TexturePath { get; set; }

        /// <summary>
        /// Gets the particles alive.
        /// </summary>
        [DontRenderProperty]
        public IReadOnlyList<Particle> Particles
        {
            get { return this.particles; }
        }

        /// <summary>
        /// Gets the texture of the particles: the texture at <see cref="TexturePath"/>, loaded
        /// again once the path changes, or the white pixel when the path is empty.
        /// </summary>
        [DontRenderProperty]
        public Texture2D Texture
        {
            get
            {
                if (this.texture == null || this.loadedTexturePath != this.TexturePath)
                {
                    this.loadedTexturePath = this.TexturePath;
                    this.texture = string.IsNullOrEmpty(this.TexturePath) ? StaticResources.WhitePixel : this.Assets.LoadAsset<Texture2D>(this.TexturePath);
                }

                return this.texture;
            }
        }

        /// <summary>
        /// Gets the position new particles start at.
        /// </summary>
        protected abstract Vector3 EmitterPosition { get; }

        /// <summary>
        /// Gets the initial velocity of new particles.
        /// </summary>
        protected abstract Vector3 Velocity { get; }

        /// <summary>
        /// Gets the largest change to the initial velocity on each axis, either way.
        /// </summary>
        protected abstract Vector3 Spread { get; }

        /// <summary>
        /// Gets the acceleration of the particles.
        /// </summary>
        protected abstract Vector3 Acceleration { get; }

        /// <summary>
        /// Ages, moves, drops and emits the particles.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            float elapsed = (float)gameTime.TotalSeconds;
            for (int i = this.particles.Count - 1; i >= 0; i--)
            {
                Particle particle = this.particles[i];
                particle.Age += elapsed;
                particle.Velocity += this.Acceleration * elapsed;
                particle.Position += particle.Velocity * elapsed;
                this.particles[i] = particle;
                if (particle.Age >= this.LifeTime)
                {
                    this.particles.RemoveAt(i);
                }
            }

            this.pending += this.EmitRate * elapsed;
            Vector3 spread = this.Spread;
            for (; this.pending >= 1; this.pending--)
            {
                var random = new Vector3((float)Random.NextDouble(), (float)Random.NextDouble(), (float)Random.NextDouble());
                this.particles.Add(new Particle() { Position = this.EmitterPosition, Velocity = this.Velocity + (spread * ((random * 2) - Vector3.One)) });
            }
        }

        /// <summary>
        /// Gets the colour of a particle, fading with its age.
        /// </summary>
        /// <param name="particle">The particle.</param>
        /// <returns>The colour.</returns>
        internal Color ColorOf(Particle particle)
        {
            return this.Color * (1 - (particle.Age / this.LifeTime));
        }

        /// <summary>
        /// Sets the default values: no particles yet, white, two seconds of life, thirty a second.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.particles = new List<Particle>();
            this.EmitRate = 30;
            this.LifeTime = 2;
            this.Color = Color.White;
        }

        /// <summary>
        /// A particle: where it is, where it goes and how long it has lived.
        /// </summary>
        public struct Particle
        {
            /// <summary>
            /// The position.
            /// </summary>
            public Vector3 Position;

            /// <summary>
            /// The velocity.
            /// </summary>
            public Vector3 Velocity;

            /// <summary>
            /// The age, in seconds.
            /// </summary>
            public float Age;
        }
    }
}
