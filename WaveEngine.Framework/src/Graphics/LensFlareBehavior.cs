using System;
using System.Runtime.Serialization;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// The behavior that goes with the <see cref="LensFlare"/> of a light entity. No flare
    /// elements are given to it anywhere, so it has nothing to update.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class LensFlareBehavior : Behavior
    {
        /// <summary>
        /// The lens flare of the entity.
        /// </summary>
        [RequiredComponent]
        public LensFlare LensFlare;

        /// <summary>
        /// Updates the behavior.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
        }
    }
}
