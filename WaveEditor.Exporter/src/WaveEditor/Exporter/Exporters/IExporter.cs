using System;
using WaveEngine.Common;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Profiles;

namespace WaveEditor.Exporter.Exporters
{
    /// <summary>
    /// IExporter interface.
    /// </summary>
    public interface IExporter
    {
        /// <summary>
        /// Gets the asset Type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        Type Type { get; }

        /// <summary>
        /// Gets the export type.
        /// </summary>
        /// <value>
        /// The export type.
        /// </value>
        string ExportType { get; }

        /// <summary>
        /// Gets the export assembly.
        /// </summary>
        /// <value>
        /// The export assembly.
        /// </value>
        string ExportAssembly { get; }

        /// <summary>
        /// Gets the source asset file suffix.
        /// </summary>
        /// <value>
        /// The suffix.
        /// </value>
        string Suffix { get; }

        /// <summary>
        /// Gets the extension.
        /// </summary>
        /// <value>
        /// The extension.
        /// </value>
        string Extension { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        Version Version { get; }

        /// <summary>
        /// Exports the specified asset.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="assetPath">The asset path.</param>
        /// <param name="outputPath">The output path.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="profile">Name of the profile.</param>
        /// <param name="hidden">if set to <c>true</c> [as hidden asset].</param>
        /// <param name="project">The project.</param>
        /// <param name="intermediateDirectory">The intermediate directory.</param>
        /// <returns>Result of the export.</returns>
        bool Export(
            AssetModel asset,
            string assetPath,
            string outputPath,
            PlatformType platform,
            string profile,
            bool hidden,
            ProjectModel project,
            string intermediateDirectory);

        /// <summary>
        /// Gets the export profile.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="platform">The platform.</param>
        /// <returns>Asset's ExportProfile</returns>
        ExportProfileModel GetExportProfile(AssetModel asset, string platform);

        /// <summary>
        /// Gets the asset path from info path.
        /// </summary>
        /// <param name="infoPath">The info path.</param>
        /// <returns>Asset path.</returns>
        string GetAssetPathFromInfo(string infoPath);

        /// <summary>
        /// Determines whether [should generate output] [the specified asset information].
        /// </summary>
        /// <param name="assetInfo">The asset information.</param>
        /// <returns>
        ///   <c>true</c> if [should generate output] [the specified asset information]; otherwise, <c>false</c>.
        /// </returns>
        bool ShouldGenerateOutput(AssetModel assetInfo);
    }
}
