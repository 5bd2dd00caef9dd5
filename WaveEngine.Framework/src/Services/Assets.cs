namespace WaveEngine.Framework.Services
{
    using System;
    using System.Collections.Generic;
    using WaveEngine.Common;
    using WaveEngine.Common.IO;

    /// <summary>
    /// Assets service: the containers of the loaded assets and models. The global container
    /// lives as long as the game; each scene creates its own container and removes it, with its
    /// assets, when it ends.
    /// </summary>
    public sealed class Assets : Service
    {
        /// <summary>
        /// The IO manager that opens the content files.
        /// </summary>
        private IIOManager ioManager;

        /// <summary>
        /// The containers by name.
        /// </summary>
        private Dictionary<string, AssetsContainer> containers;

        /// <summary>
        /// Initializes a new instance of the <see cref="Assets"/> class.
        /// </summary>
        /// <param name="ioManager">The IO manager of the adapter.</param>
        public Assets(IIOManager ioManager)
        {
            if (ioManager == null)
            {
                throw new ArgumentNullException("ioManager");
            }

            this.ioManager = ioManager;
            this.containers = new Dictionary<string, AssetsContainer>();
            this.Global = new AssetsContainer(ioManager);
        }

        /// <summary>
        /// Gets the global container.
        /// </summary>
        public AssetsContainer Global { get; private set; }

        /// <summary>
        /// Creates a container.
        /// </summary>
        /// <param name="name">The container name.</param>
        /// <returns>The new container.</returns>
        public AssetsContainer CreateContainer(string name)
        {
            if (this.containers.ContainsKey(name))
            {
                throw new InvalidOperationException(string.Format("The assets container {0} already exists.", name));
            }

            var container = new AssetsContainer(this.ioManager);
            this.containers.Add(name, container);
            return container;
        }

        /// <summary>
        /// Unloads the assets of a container and removes it. Nothing happens for an unknown name.
        /// </summary>
        /// <param name="name">The container name.</param>
        public void RemoveContainer(string name)
        {
            AssetsContainer container;
            if (this.containers.TryGetValue(name, out container))
            {
                container.UnloadAll();
                this.containers.Remove(name);
            }
        }

        /// <summary>
        /// Unloads the assets of every container.
        /// </summary>
        protected override void Terminate()
        {
            foreach (AssetsContainer container in this.containers.Values)
            {
                container.UnloadAll();
            }

            this.containers.Clear();
            this.Global.UnloadAll();
        }
    }
}
