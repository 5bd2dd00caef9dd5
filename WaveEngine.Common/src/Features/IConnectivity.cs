using System;

namespace WaveEngine.Common.Features
{
    /// <summary>
    /// Network connectivity of the device.
    /// </summary>
    public interface IConnectivity : IDisposable
    {
        /// <summary>
        /// Raised when the network becomes reachable or unreachable.
        /// </summary>
        event EventHandler<IsConnectedChangedEventArgs> IsConnectedChanged;

        /// <summary>
        /// Gets a value indicating whether the network is reachable.
        /// </summary>
        bool IsConnected { get; }
    }
}
