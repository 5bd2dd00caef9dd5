namespace WaveEngine.Components.Particles
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Draws the particles of a 2D particle system as quads centred on them, at the entity's draw
    /// order, in a render layer's sprite batch.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Particles")]
    public class ParticleSystemRenderer2D : Drawable2D
    {
        private static int instances;

        /// <summary>
        /// The transform.
        /// </summary>
        [RequiredComponent(false)]
        protected Transform2D transform;

        /// <summary>
        /// The particle system.
        /// </summary>
        [RequiredComponent]
        protected ParticleSystem2D system;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParticleSystemRenderer2D"/> class, in the
        /// alpha layer.
        /// </summary>
        public ParticleSystemRenderer2D()
            : base("ParticleSystemRenderer2D" + instances++, DefaultLayers.Alpha)
        {
        }

        /// <summary>
        /// Queues a quad for each particle in the layer's sprite batch.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            Texture2D texture = this.system.Texture;
            var origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            var scale = new Vector2(this.system.Size / texture.Width, this.system.Size / texture.Height);
            foreach (var particle in this.system.Particles)
            {
                var position = new Vector2(particle.Position.X, particle.Position.Y);
                this.layer.SpriteBatch.Draw(texture, position, null, this.system.ColorOf(particle), 0f, origin, scale, default(SpriteEffects), this.transform.DrawOrder);
            }
        }

        /// <summary>
        /// Sets the transform's rectangle to one particle's quad.
        /// </summary>
        protected override void RefreshBoundingBox()
        {
            this.transform.Rectangle = new RectangleF(0, 0, this.system.Size, this.system.Size);
        }
    }
}
