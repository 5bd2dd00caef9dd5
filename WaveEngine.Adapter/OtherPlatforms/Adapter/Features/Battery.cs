/*
 * Reports battery state from Windows Forms SystemInformation.PowerStatus, reading fresh values on
 * every property access. A two-second timer polls these properties while BatteryChanged has
 * subscribers. It raises the event only when percent, status or power source differs from the last
 * raised snapshot. The timer starts on each subscription and stops when the last handler is
 * removed.
 */
namespace WaveEngine.Adapter.Features
{
    using System;
    using WaveEngine.Common.Features;
    using WindowsTimer = System.Windows.Forms.Timer;

    public class Battery : BaseBattery
    {
        /// <summary>
        /// A Windows Forms timer, so Tick arrives through the message loop of the thread that
        /// started it; with no running message loop, no ticks are delivered.
        /// </summary>
        private global::System.Windows.Forms.Timer timer;
        /// <summary>
        /// Null until the first tick, so the first tick always raises the event.
        /// </summary>
        public BatteryChangedEventArgs LastBatteryChangedEventArgs;
        private bool disposed;

        public override int RemainingChargePercent
        {
            get
            {
                var powerStatus = global::System.Windows.Forms.SystemInformation.PowerStatus;
                // BatteryLifePercent is a fraction from 0 to 1; for example 0.835 becomes 83.5 and
                // the cast truncates it to 83.
                return (int)(powerStatus.BatteryLifePercent * 100f);
            }
        }

        public override BatteryStatus Status
        {
            get
            {
                var powerStatus = global::System.Windows.Forms.SystemInformation.PowerStatus;
                var chargeStatus = powerStatus.BatteryChargeStatus;
                // The checks run in priority order (Unknown, then no battery, then Charging), so a
                // charging battery that is also flagged High reports Charging.
                if (chargeStatus == global::System.Windows.Forms.BatteryChargeStatus.Unknown)
                {
                    return BatteryStatus.Unknown;
                }

                if (chargeStatus.HasFlag(global::System.Windows.Forms.BatteryChargeStatus.NoSystemBattery))
                {
                    return BatteryStatus.NotAvailable;
                }

                if (chargeStatus.HasFlag(global::System.Windows.Forms.BatteryChargeStatus.Charging))
                {
                    return BatteryStatus.Charging;
                }

                // Zero means no flag is set, which is a battery between low and high that is not
                // charging, so it counts as discharging along with High, Low and Critical.
                if (chargeStatus == 0 ||
                    chargeStatus.HasFlag(global::System.Windows.Forms.BatteryChargeStatus.High) ||
                    chargeStatus.HasFlag(global::System.Windows.Forms.BatteryChargeStatus.Low) ||
                    chargeStatus.HasFlag(global::System.Windows.Forms.BatteryChargeStatus.Critical))
                {
                    return BatteryStatus.Discharging;
                }

                return BatteryStatus.Unknown;
            }
        }

        public override PowerSource PowerSource
        {
            get
            {
                var powerStatus = global::System.Windows.Forms.SystemInformation.PowerStatus;
                var ps = powerStatus.PowerLineStatus;
                // Any line status other than Online, including Offline and Unknown, is reported as
                // battery power.
                if (ps == global::System.Windows.Forms.PowerLineStatus.Online)
                {
                    return PowerSource.Plugged;
                }
                else
                {
                    return PowerSource.Battery;
                }
            }
        }

        public override event BatteryChangedEventHandler BatteryChanged
        {
            add
            {
                base.BatteryChanged += value;
                // Calling Start on a running timer changes nothing, so every subscription can call
                // it.
                this.timer.Start();
            }

            remove
            {
                base.BatteryChanged -= value;
                // Polling stops only when no handler is left after this removal.
                if (!this.IsBatteryChangedEventSubscribed())
                {
                    this.timer.Stop();
                }
            }
        }

        public Battery()
        {
            this.timer = new WindowsTimer();
            this.timer.Interval = 2000;
            this.timer.Tick += this.Timer_Tick;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            var eventArgs = new BatteryChangedEventArgs()
            {
                RemainingChargePercent = this.RemainingChargePercent,
                Status = this.Status,
                PowerSource = this.PowerSource
            };

            // Comparison with previous event
            if (this.LastBatteryChangedEventArgs != null && eventArgs.RemainingChargePercent == this.LastBatteryChangedEventArgs.RemainingChargePercent &&
                eventArgs.PowerSource == this.LastBatteryChangedEventArgs.PowerSource &&
                eventArgs.Status == this.LastBatteryChangedEventArgs.Status)
            {
                return;
            }

            // Only changed readings replace the snapshot, so each tick is compared with the last
            // raised event, not with the previous tick.
            this.LastBatteryChangedEventArgs = eventArgs;

            this.OnBatteryChanged(eventArgs);
        }

        public override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.timer.Stop();
                    this.timer.Tick -= this.Timer_Tick;
                    this.timer.Dispose();
                }

                this.disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
