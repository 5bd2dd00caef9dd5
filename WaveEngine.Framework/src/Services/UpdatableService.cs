using System;
using WaveEngine.Common;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// A service that <see cref="WaveServices"/> updates once per frame.
    /// </summary>
    public abstract class UpdatableService : Service
    {
        /// <summary>
        /// Updates the service.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public abstract void Update(TimeSpan gameTime);
    }
}
