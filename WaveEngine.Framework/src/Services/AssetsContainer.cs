namespace WaveEngine.Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using WaveEngine.Common;
    using WaveEngine.Common.IO;
    using WaveEngine.Common.Serialization;

    /// <summary>
    /// A set of loaded assets and models, each kept by its content path, so the same path gives
    /// the same instance until it is unloaded.
    /// </summary>
    public class AssetsContainer
    {
        /// <summary>
        /// The IO manager that opens the content files.
        /// </summary>
        private IIOManager ioManager;

        /// <summary>
        /// The loaded assets by path.
        /// </summary>
        private Dictionary<string, ILoadable> assets;

        /// <summary>
        /// The cached models by path.
        /// </summary>
        private Dictionary<string, object> models;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetsContainer"/> class.
        /// </summary>
        /// <param name="ioManager">The IO manager.</param>
        internal AssetsContainer(IIOManager ioManager)
        {
            this.ioManager = ioManager;
            this.assets = new Dictionary<string, ILoadable>();
            this.models = new Dictionary<string, object>();
        }

        /// <summary>
        /// Loads an exported asset, or gives the one already loaded from the path. The asset
        /// reads the content file with the service it loads into, such as the graphics device.
        /// </summary>
        /// <typeparam name="T">The asset type.</typeparam>
        /// <param name="path">The content path.</param>
        /// <returns>The asset.</returns>
        public T LoadAsset<T>(string path)
            where T : ILoadable
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            ILoadable loaded;
            if (this.assets.TryGetValue(path, out loaded))
            {
                if (loaded is T)
                {
                    return (T)loaded;
                }

                throw new InvalidOperationException(string.Format("The asset {0} is already loaded as {1}.", path, loaded.GetType().Name));
            }

            T asset = (T)Activator.CreateInstance(typeof(T), true);
            this.ReadAsset(asset, path);
            this.assets.Add(path, asset);
            return asset;
        }

        /// <summary>
        /// Reads a loaded asset again from its content file, into the same instance, so its
        /// users see the new content. Nothing happens when the path is not loaded.
        /// </summary>
        /// <typeparam name="T">The asset type.</typeparam>
        /// <param name="path">The content path.</param>
        public void RefreshAsset<T>(string path)
            where T : ILoadable
        {
            ILoadable loaded;
            if (this.assets.TryGetValue(path, out loaded) && loaded is T)
            {
                loaded.Unload();
                this.ReadAsset(loaded, path);
            }
        }

        /// <summary>
        /// Unloads an asset. Nothing happens when the path is not loaded.
        /// </summary>
        /// <param name="path">The content path.</param>
        public void UnloadAsset(string path)
        {
            ILoadable loaded;
            if (path != null && this.assets.TryGetValue(path, out loaded))
            {
                this.assets.Remove(path);
                loaded.Unload();
            }
        }

        /// <summary>
        /// Reads a model file with the serializer of the game.
        /// </summary>
        /// <typeparam name="T">The model type.</typeparam>
        /// <param name="path">The content path.</param>
        /// <param name="cache">Whether the model is kept, so later loads of the path give the same instance.</param>
        /// <returns>The model.</returns>
        public T LoadModel<T>(string path, bool cache)
        {
            object model;
            if (this.models.TryGetValue(path, out model) && model is T)
            {
                return (T)model;
            }

            T result = this.ReadModel<T>(path);
            if (cache)
            {
                this.models[path] = result;
            }

            return result;
        }

        /// <summary>
        /// Reads a kept model again from its file, so later loads give the new content. Nothing
        /// happens when the model is not kept.
        /// </summary>
        /// <typeparam name="T">The model type.</typeparam>
        /// <param name="path">The content path.</param>
        public void RefreshModel<T>(string path)
        {
            if (this.models.ContainsKey(path))
            {
                this.models[path] = this.ReadModel<T>(path);
            }
        }

        /// <summary>
        /// Keeps a model under a new path, after its file was renamed.
        /// </summary>
        /// <param name="oldPath">The old content path.</param>
        /// <param name="newPath">The new content path.</param>
        public void RenameModel(string oldPath, string newPath)
        {
            object model;
            if (this.models.TryGetValue(oldPath, out model))
            {
                this.models.Remove(oldPath);
                this.models[newPath] = model;
            }
        }

        /// <summary>
        /// Unloads every asset and forgets every model.
        /// </summary>
        internal void UnloadAll()
        {
            foreach (ILoadable loaded in this.assets.Values.ToArray())
            {
                loaded.Unload();
            }

            this.assets.Clear();
            this.models.Clear();
        }

        /// <summary>
        /// Reads an asset from its content file: the asset implements
        /// <see cref="ILoadable{T}"/> for the service it loads into.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="path">The content path.</param>
        private void ReadAsset(ILoadable asset, string path)
        {
            Type loadableInterface = asset.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ILoadable<>));
            if (loadableInterface == null)
            {
                throw new InvalidOperationException(string.Format("{0} cannot be loaded from a file.", asset.GetType().Name));
            }

            Type deviceType = loadableInterface.GetGenericArguments()[0];
            object device = WaveServices.GetService(deviceType);

            asset.AssetPath = path;
            using (Stream stream = this.ioManager.OpenContentFile(path))
            {
                try
                {
                    loadableInterface.GetMethod("Load").Invoke(asset, new object[] { device, stream });
                }
                catch (TargetInvocationException ex)
                {
                    // The exception of the asset's own Load is thrown as it is.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }

        /// <summary>
        /// Reads a model file.
        /// </summary>
        /// <typeparam name="T">The model type.</typeparam>
        /// <param name="path">The content path.</param>
        /// <returns>The model.</returns>
        private T ReadModel<T>(string path)
        {
            ISerializer serializer = SerializerFactory.GetSerializer<T>();
            using (Stream stream = this.ioManager.OpenContentFile(path))
            {
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
