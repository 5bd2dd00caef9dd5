using System;

namespace WaveEngine.Common.Features
{
    /// <summary>
    /// Battery Changed EventArgs
    /// </summary>
    public class BatteryChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Remaining Charge Percent
        /// </summary>
        public int RemainingChargePercent { get; set; }

        /// <summary>
        /// Status
        /// </summary>
        public BatteryStatus Status { get; set; }

        /// <summary>
        /// Power Source
        /// </summary>
        public PowerSource PowerSource { get; set; }
    }
}
