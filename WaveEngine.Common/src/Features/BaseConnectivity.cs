using System;

namespace WaveEngine.Common.Features
{
    /// <summary>
    /// Base of the platform connectivity checks: holds the handlers of
    /// <see cref="IsConnectedChanged"/> and raises it.
    /// </summary>
    public abstract class BaseConnectivity : IConnectivity
    {
        /// <inheritdoc/>
        public event EventHandler<IsConnectedChangedEventArgs> IsConnectedChanged;

        /// <inheritdoc/>
        public abstract bool IsConnected { get; }

        /// <summary>
        /// Releases the connectivity check.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the connectivity check.
        /// </summary>
        /// <param name="disposing">Whether this is called from <see cref="Dispose()"/>.</param>
        public virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Raises <see cref="IsConnectedChanged"/>.
        /// </summary>
        /// <param name="args">The new connectivity.</param>
        protected void OnIsConnectedChanged(IsConnectedChangedEventArgs args)
        {
            this.IsConnectedChanged?.Invoke(this, args);
        }
    }
}
