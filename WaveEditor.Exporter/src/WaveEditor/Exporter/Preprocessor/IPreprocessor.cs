using System;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;

namespace WaveEditor.Exporter.Preprocessor
{
    /// <summary>
    /// Interface for an asset preprocessor.
    /// </summary>
    public interface IPreprocessor
    {
        /// <summary>
        /// Gets the acceptable asset extensions.
        /// </summary>
        /// <value>
        /// The extension.
        /// </value>
        string[] Extension { get; }

        /// <summary>
        /// Gets the type of the preprocessor.
        /// </summary>
        /// <value>The type of the preprocessor.</value>
        Type PreprocessorType { get; }

        /// <summary>
        /// Gets a value indicating whether this preprocessor uses only the intermediate directory or rebuilds a whole project for preprocessing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this preprocessor uses a only a Directory; otherwise, <c>false</c>.
        /// </value>
        bool UsesDirectory { get; }

        /// <summary>
        /// Preprocesses the asset from an intermediate directory.
        /// </summary>
        /// <param name="assetModel">The asset model.</param>
        /// <param name="intermediateDirectory">The intermediate directory.</param>
        /// <param name="thumbnail">The generated thumbnail, if the asset supports it.</param>
        /// <returns>Resulting asset model metadata.</returns>
        AssetElement Preprocess(AssetModel assetModel, string intermediateDirectory, out byte[] thumbnail);

        /// <summary>
        /// Generates the thumbnail.
        /// </summary>
        /// <param name="assetPath">The source asset path.</param>
        /// <returns>Thumbnail image as byte array.</returns>
        byte[] GenerateThumbnail(string assetPath);
    }
}
