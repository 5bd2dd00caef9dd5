using System;

namespace WaveEngine.Common.Features
{
    /// <summary>
    /// Base of the platform batteries: holds the handlers of <see cref="BatteryChanged"/> and
    /// raises it.
    /// </summary>
    public abstract class BaseBattery : IBattery
    {
        /// <inheritdoc/>
        public virtual event BatteryChangedEventHandler BatteryChanged;

        /// <inheritdoc/>
        public abstract int RemainingChargePercent { get; }

        /// <inheritdoc/>
        public abstract BatteryStatus Status { get; }

        /// <inheritdoc/>
        public abstract PowerSource PowerSource { get; }

        /// <summary>
        /// Releases the battery.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the battery.
        /// </summary>
        /// <param name="disposing">Whether this is called from <see cref="Dispose()"/>.</param>
        public virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Determines whether any handler is subscribed to <see cref="BatteryChanged"/>.
        /// </summary>
        /// <returns><c>true</c> if a handler is subscribed; otherwise, <c>false</c>.</returns>
        protected bool IsBatteryChangedEventSubscribed()
        {
            return this.BatteryChanged != null;
        }

        /// <summary>
        /// Raises <see cref="BatteryChanged"/>.
        /// </summary>
        /// <param name="args">The new battery readings.</param>
        protected void OnBatteryChanged(BatteryChangedEventArgs args)
        {
            this.BatteryChanged?.Invoke(this, args);
        }
    }
}
