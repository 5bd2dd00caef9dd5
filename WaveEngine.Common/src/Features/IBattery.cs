using System;

namespace WaveEngine.Common.Features
{
    /// <summary>
    /// Handles the <see cref="IBattery.BatteryChanged"/> event.
    /// </summary>
    /// <param name="sender">The battery.</param>
    /// <param name="e">The new battery readings.</param>
    public delegate void BatteryChangedEventHandler(object sender, BatteryChangedEventArgs e);

    /// <summary>
    /// Battery of the device.
    /// </summary>
    public interface IBattery : IDisposable
    {
        /// <summary>
        /// Raised when the charge, status or power source changes.
        /// </summary>
        event BatteryChangedEventHandler BatteryChanged;

        /// <summary>
        /// Gets the remaining charge, from 0 to 100.
        /// </summary>
        int RemainingChargePercent { get; }

        /// <summary>
        /// Gets the charge status.
        /// </summary>
        BatteryStatus Status { get; }

        /// <summary>
        /// Gets the power source.
        /// </summary>
        PowerSource PowerSource { get; }
    }
}
