/*
 * Bundles the desktop vibrate, battery and connectivity implementations and creates all three once
 * in the constructor; creating Connectivity starts its first reachability probe.
 */
namespace WaveEngine.Adapter.Features
{
    using WaveEngine.Common.Features;

    public class Features : IFeatures
    {
        public IVibrate Vibrate { get; private set; }

        public IBattery Battery { get; private set; }
        public IConnectivity Connectivity { get; private set; }

        public Features()
        {
            this.Vibrate = new Vibrate();
            this.Battery = new Battery();
            this.Connectivity = new Connectivity();
        }
    }
}
