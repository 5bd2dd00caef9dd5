/*
 * Tracks internet reachability by sending an HTTP HEAD request to a probe host and treating a
 * success status code as connected. The constructor starts the first probe on the thread pool and
 * subscribes to system network changes. Each change re-probes, caches the result and raises
 * IsConnectedChanged. IsConnected blocks until the first probe completes, then returns the cached
 * flag.
 */
namespace WaveEngine.Adapter.Features
{
    using global::System;
    using global::System.Net.Http;
    using global::System.Net.NetworkInformation;
    using global::System.Threading.Tasks;
    using WaveEngine.Common.Features;

    public class Connectivity : BaseConnectivity
    {
        /// <summary>
        /// The host probed for reachability: the WAVE_REACHABILITY_HOST setting of the environment
        /// points it elsewhere (tests point it at this machine).
        /// </summary>
        private static readonly string ReachabilityHost = Environment.GetEnvironmentVariable("WAVE_REACHABILITY_HOST") ?? "http://google.com";

        private bool disposed;
        private bool isConnected;
        private Task initialTask;

        public Connectivity()
        {
            // The lambda both assigns the cached flag and is the task that IsConnected waits on.
            this.initialTask = Task.Run(async () => this.isConnected = await this.IsReachableHost(ReachabilityHost));
            NetworkChange.NetworkAvailabilityChanged += this.OnNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged += this.OnNetworkAddressChanged;
        }

        public override bool IsConnected
        {
            get
            {
                // A null task and a finished task both compare unequal to false, so in either case
                // the cached value is returned without waiting.
                if (this.initialTask?.IsCompleted != false)
                {
                    return this.isConnected;
                }
                else
                {
                    this.initialTask.Wait();
                    return this.isConnected;
                }
            }
        }

        public override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // free managed resources
                    NetworkChange.NetworkAvailabilityChanged -= this.OnNetworkAvailabilityChanged;
                    NetworkChange.NetworkAddressChanged -= this.OnNetworkAddressChanged;
                }

                this.disposed = true;
            }

            base.Dispose(disposing);
        }

        private async void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // When the network is reported unavailable, && skips the probe and the flag becomes
            // false at once.
            this.isConnected = e.IsAvailable && await this.IsReachableHost(ReachabilityHost);
            this.OnIsConnectedChanged(new IsConnectedChangedEventArgs()
            {
                IsConnected = this.IsConnected,
            });
        }

        private async void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            // An address change gives no hint about availability, so reachability is always probed
            // again.
            this.isConnected = await this.IsReachableHost(ReachabilityHost);
            this.OnIsConnectedChanged(new IsConnectedChangedEventArgs()
            {
                IsConnected = this.IsConnected,
            });
        }

        private async Task<bool> IsReachableHost(string host)
        {
            bool isReachable = false;
            try
            {
                // Each probe gets a new client; any exception, such as a DNS failure or a timeout,
                // lands in the catch and leaves the result as unreachable.
                using (HttpClient client = new HttpClient())
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Head, host);
                    HttpResponseMessage response = await client.SendAsync(request);
                    isReachable = response.IsSuccessStatusCode;
                }
            }
            catch
            {
            }

            return isReachable;
        }
    }
}
