using System;
using System.Collections.Generic;
using WaveEngine.Common;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// Registry of the running services. Services are kept in registration order, and that is
    /// the order in which they are initialized, updated and notified.
    /// </summary>
    public static class WaveServices
    {
        /// <summary>
        /// The registered services, in registration order.
        /// </summary>
        private static List<Service> services = new List<Service>();

        /// <summary>
        /// The services already initialized.
        /// </summary>
        private static HashSet<Service> initializedServices = new HashSet<Service>();

        /// <summary>
        /// Set by <see cref="InitializeServices"/>; from then on a registered service is
        /// initialized at once.
        /// </summary>
        private static bool servicesInitialized;

        /// <summary>
        /// Gets the registered services, in registration order.
        /// </summary>
        public static IEnumerable<Service> RegisteredServices
        {
            get { return services; }
        }

        /// <summary>
        /// Gets the platform service.
        /// </summary>
        public static Platform Platform
        {
            get { return GetService<Platform>(); }
        }

        /// <summary>
        /// Gets the screen context manager.
        /// </summary>
        public static ScreenContextManager ScreenContextManager
        {
            get { return GetService<ScreenContextManager>(); }
        }

        /// <summary>
        /// Gets the graphics device.
        /// </summary>
        public static GraphicsDevice GraphicsDevice
        {
            get { return GetService<GraphicsDevice>(); }
        }

        /// <summary>
        /// Gets the input service.
        /// </summary>
        public static Input Input
        {
            get { return GetService<Input>(); }
        }

        /// <summary>
        /// Gets the assets service.
        /// </summary>
        public static Assets Assets
        {
            get { return GetService<Assets>(); }
        }

        /// <summary>
        /// Gets the storage service.
        /// </summary>
        public static Storage Storage
        {
            get { return GetService<Storage>(); }
        }

        /// <summary>
        /// Gets the touch panel service.
        /// </summary>
        public static TouchPanel TouchPanel
        {
            get { return GetService<TouchPanel>(); }
        }

        /// <summary>
        /// Gets the sound player.
        /// </summary>
        public static SoundPlayer SoundPlayer
        {
            get { return GetService<SoundPlayer>(); }
        }

        /// <summary>
        /// Gets the random generator.
        /// </summary>
        public static Random Random
        {
            get { return GetService<Random>(); }
        }

        /// <summary>
        /// Gets the layout service.
        /// </summary>
        public static Layout Layout
        {
            get { return GetService<Layout>(); }
        }

        /// <summary>
        /// Registers a service. After <see cref="InitializeServices"/> has run, the service is
        /// initialized at once.
        /// </summary>
        /// <param name="service">The service.</param>
        public static void RegisterService(Service service)
        {
            services.Add(service);

            if (servicesInitialized)
            {
                InitializeService(service);
            }
        }

        /// <summary>
        /// Unregisters a service and terminates it.
        /// </summary>
        /// <param name="service">The service.</param>
        public static void UnregisterService(Service service)
        {
            if (services.Remove(service) && initializedServices.Remove(service))
            {
                service.BaseTerminate();
            }
        }

        /// <summary>
        /// Gets the first registered service of a type.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <param name="isExactType">If true, only a service of exactly that type; otherwise also a service derived from it.</param>
        /// <returns>The service, or null when none is registered.</returns>
        public static T GetService<T>(bool isExactType = true)
            where T : Service
        {
            return (T)GetService(typeof(T), isExactType);
        }

        /// <summary>
        /// Gets the first registered service of a type.
        /// </summary>
        /// <param name="type">The service type.</param>
        /// <param name="isExactType">If true, only a service of exactly that type; otherwise also a service derived from it.</param>
        /// <returns>The service, or null when none is registered.</returns>
        public static Service GetService(Type type, bool isExactType = true)
        {
            for (int i = 0; i < services.Count; i++)
            {
                Service service = services[i];
                Type serviceType = service.GetType();

                if (isExactType ? serviceType == type : type.IsAssignableFrom(serviceType))
                {
                    return service;
                }
            }

            return null;
        }

        /// <summary>
        /// Initializes every registered service not yet initialized, in registration order.
        /// </summary>
        public static void InitializeServices()
        {
            servicesInitialized = true;

            foreach (Service service in services.ToArray())
            {
                InitializeService(service);
            }
        }

        /// <summary>
        /// Updates the updatable services, in registration order.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public static void UpdateServices(TimeSpan gameTime)
        {
            foreach (Service service in services.ToArray())
            {
                UpdatableService updatable = service as UpdatableService;
                if (updatable != null)
                {
                    updatable.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Notifies the services that the game entered the foreground: the sounds paused when it
        /// left play again.
        /// </summary>
        public static void OnActivated()
        {
            SoundPlayer soundPlayer = SoundPlayer;
            if (soundPlayer != null)
            {
                soundPlayer.ResumeAllSounds();
            }
        }

        /// <summary>
        /// Notifies the services that the game entered the background: the playing sounds pause.
        /// </summary>
        public static void OnDeactivated()
        {
            SoundPlayer soundPlayer = SoundPlayer;
            if (soundPlayer != null)
            {
                soundPlayer.PauseAllSounds();
            }
        }

        /// <summary>
        /// Initializes a service once.
        /// </summary>
        /// <param name="service">The service.</param>
        private static void InitializeService(Service service)
        {
            if (initializedServices.Add(service))
            {
                service.BaseInitialize();
            }
        }
    }
}
