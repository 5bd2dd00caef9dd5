/*
 * Reads Windows power information through SystemInformation.PowerStatus and maps it to the
 * engine's battery percent, status and power-source values. Polling only runs while at least one
 * BatteryChanged handler is attached: adding a handler starts a Windows Forms timer, and removing
 * the last one stops it. On each tick the three values are captured into a new event args object
 * and compared with the last one raised, so handlers are called only when something differs.
 */
using System;
using System.Windows.Forms;
using WaveEngine.Common.Attributes;

namespace WaveEngine.Common.Features
{
    /// <summary>
    /// Battery status feature for monitoring remaining battery life.
    /// </summary>
    public class Battery : BaseBattery
    {
        /// <summary>
        /// Holds the last snapshot that was raised; it stays null until the first tick, so the
        /// first tick after subscribing always raises the event.
        /// </summary>
        public BatteryChangedEventArgs LastBatteryChangedEventArgs;

        /// <summary>
        /// A Windows Forms timer, so Tick runs through the message loop of the thread that created
        /// this instance.
        /// </summary>
        Timer timer;
        bool disposed = false;

        /// <summary>
        /// Gets the remaining chagre battery percent.
        /// </summary>
        public override int RemainingChargePercent => (int)(SystemInformation.PowerStatus.BatteryLifePercent * 100);


        /// <summary>
        /// Gets the battery status.
        /// </summary>
        public override BatteryStatus Status
        {
            get
            {
                // BatteryChargeStatus is a flags enum, so one reading can carry several flags,
                // such as Charging together with Low.
                var status = SystemInformation.PowerStatus.BatteryChargeStatus;

                // Unknown is compared for equality and tested before the flag checks, so it is
                // never confused with a combination of flags.
                if (status == BatteryChargeStatus.Unknown)
                    return BatteryStatus.Unknown;

                if (status.HasFlag(BatteryChargeStatus.NoSystemBattery))
                    return BatteryStatus.NotPresent;

                // Charging is tested before High, Low and Critical, so Charging|Low maps to
                // Charging, not Discharging.
                if (status.HasFlag(BatteryChargeStatus.Charging))
                    return BatteryStatus.Charging;

                // A value of 0 has no flag set and is treated as discharging, like any level flag
                // without Charging.
                if (status == 0 ||
                    status.HasFlag(BatteryChargeStatus.High) ||
                    status.HasFlag(BatteryChargeStatus.Low) ||
                    status.HasFlag(BatteryChargeStatus.Critical))
                    return BatteryStatus.Discharging;

                return BatteryStatus.Unknown;
            }
        }

        /// <summary>
        /// Gets the used power source.
        /// </summary>
        public override PowerSource PowerSource
        {
            get
            {
                var status = SystemInformation.PowerStatus.PowerLineStatus;

                // Only Online maps to the charger; Offline and Unknown both report Battery.
                if (status == PowerLineStatus.Online)
                    return PowerSource.BatteryCharger;

                return PowerSource.Battery;
            }
        }

        /// <summary>
        /// Occurs when the battery is changed.
        /// </summary>
        public override event BatteryChangedEventHandler BatteryChanged
        {
            add
            {
                base.BatteryChanged += value;
                // Start is called on every add; when the timer is already running it keeps
                // running.
                this.timer.Start();
            }
            remove
            {
                base.BatteryChanged -= value;

                // The timer stops only once the base reports no handlers left, so removing one of
                // several handlers keeps polling.
                if (!IsBatteryChangedEventSubscribed())
                    this.timer.Stop();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Battery" />.
        /// </summary>
        public Battery()
        {
            // The timer is created stopped; polling begins with the first BatteryChanged
            // subscription.
            this.timer = new Timer();
            // Interval is in milliseconds, so the power state is sampled every two seconds.
            this.timer.Interval = 2000;
            this.timer.Tick += this.Timer_Tick;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            var args = new BatteryChangedEventArgs();
            args.RemainingChargePercent = this.RemainingChargePercent;
            args.Status = this.Status;
            args.PowerSource = this.PowerSource;

            if (this.LastBatteryChangedEventArgs != null &&
                args.RemainingChargePercent == this.LastBatteryChangedEventArgs.RemainingChargePercent &&
                args.PowerSource == this.LastBatteryChangedEventArgs.PowerSource &&
                args.Status == this.LastBatteryChangedEventArgs.Status)
            {
                return;
            }

            // Stored before raising, so a handler that reads LastBatteryChangedEventArgs sees the
            // values it was called with.
            this.LastBatteryChangedEventArgs = args;
            this.OnBatteryChanged(args);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="T:Battery" />.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        public override void Dispose(bool disposing)
        {
            // The flag makes repeated calls skip the timer cleanup, while base.Dispose still runs
            // on every call.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.timer.Stop();
                    // Tick is unhooked before disposal so the timer no longer references this
                    // instance.
                    this.timer.Tick -= this.Timer_Tick;
                    this.timer.Dispose();
                }

                this.disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
