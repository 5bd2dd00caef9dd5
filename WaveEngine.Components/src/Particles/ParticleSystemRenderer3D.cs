namespace WaveEngine.Components.Particles
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Draws the particles of a 3D particle system as quads facing the camera, in the alpha
    /// layer's billboard batch.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Particles")]
    public class ParticleSystemRenderer3D : Drawable3D
    {
        private static int instances;

        /// <summary>
        /// The particle system.
        /// </summary>
        [RequiredComponent]
        protected ParticleSystem3D system;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParticleSystemRenderer3D"/> class.
        /// </summary>
        public ParticleSystemRenderer3D()
            : base("ParticleSystemRenderer3D" + instances++)
        {
        }

        /// <summary>
        /// Queues a quad for each particle in the alpha layer's billboard batch.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            RenderLayer alpha = this.RenderManager.FindLayer(DefaultLayers.Alpha);
            if (alpha == null)
            {
                return;
            }

            var size = new Vector2(this.system.Size, this.system.Size);
            foreach (var particle in this.system.Particles)
            {
                alpha.BillboardBatch.DrawBillboard(this.system.Texture, particle.Position, 0, size, Vector2.Center, this.system.ColorOf(particle));
            }
        }

        /// <summary>
        /// Releases nothing: the texture belongs to the assets.
        /// </summary>
        /// <param name="disposing">True when called from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
