using System;

namespace WaveEngine.Common.Features
{
    /// <summary>
    /// Network connectivity changed.
    /// </summary>
    public class IsConnectedChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether the network is reachable.
        /// </summary>
        public bool IsConnected { get; set; }
    }
}
