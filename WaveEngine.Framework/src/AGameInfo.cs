/*
 * Holds the services a derived game info adds to Services, and Initialize registers each one, in
 * list order, with the global WaveServices registry.
 */
using System.Collections.Generic;
using WaveEngine.Common;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework
{
    /// <summary>
    /// A base class that represents a game info.
    /// </summary>
    public abstract class AGameInfo
    {
        public List<Service> Services { get; private set; }

        public AGameInfo()
        {
            // Starts empty; derived classes add services before Initialize runs.
            this.Services = new List<Service>();
        }

        public void Initialize()
        {
            foreach (Service service in this.Services)
            {
                WaveServices.RegisterService(service);
            }
        }
    }
}
