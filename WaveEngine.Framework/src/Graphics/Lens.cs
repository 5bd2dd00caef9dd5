using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Base of the image effects of a camera. The camera renders its scene into the source
    /// target of its first lens; each lens draws from its source into its destination, which
    /// is the source of the next lens, and the last lens writes to the camera's target.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract class Lens : Component
    {
        /// <summary>
        /// Gets or sets a value indicating whether the lens is applied.
        /// </summary>
        [DataMember]
        public bool Active { get; set; }

        /// <summary>
        /// Gets or sets the target the lens reads.
        /// </summary>
        public RenderTarget Source { get; set; }

        /// <summary>
        /// Gets or sets the target the lens writes; null is the screen.
        /// </summary>
        public RenderTarget Destination { get; set; }

        /// <summary>
        /// Draws the effect from <see cref="Source"/> into <see cref="Destination"/>.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public abstract void Render(TimeSpan gameTime);

        /// <summary>
        /// Sets the default values: the lens is active.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Active = true;
        }
    }
}
