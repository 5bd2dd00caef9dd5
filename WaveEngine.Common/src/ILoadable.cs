using System;
using System.IO;

namespace WaveEngine.Common
{
    /// <summary>
    /// An asset that is loaded from a path and can be unloaded.
    /// </summary>
    public interface ILoadable
    {
        /// <summary>
        /// Gets or sets the asset path.
        /// </summary>
        /// <value>
        /// The asset path.
        /// </value>
        string AssetPath { get; set; }

        /// <summary>
        /// Unloads the asset.
        /// </summary>
        void Unload();
    }

    /// <summary>
    /// An asset that is read from a stream with a device of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The device type used to load the asset.</typeparam>
    public interface ILoadable<T> : ILoadable
    {
        /// <summary>
        /// Gets the version of the reader.
        /// </summary>
        /// <value>
        /// The reader version.
        /// </value>
        Version ReaderVersion { get; }

        /// <summary>
        /// Loads the asset from a stream.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="stream">The stream.</param>
        void Load(T device, Stream stream);
    }
}
