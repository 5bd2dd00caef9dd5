using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEditor.Exporter.Exporters;
using WaveEditor.Exporter.Preprocessor;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common;
using WaveEngine.Common.Serialization;
using WaveEngine.Framework;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;

namespace WaveEditor.Exporter
{
    /// <summary>
    /// Exports the assets of a project into the files the engine loads: each source asset has an
    /// info file beside it (<c>name.ext.winfo</c>, its <see cref="AssetModel"/>), whose asset model
    /// picks the exporter; the exporter writes <c>name.ext.wpk</c>, the bytes that the engine
    /// type's <c>ILoadable.Load</c> reads. A file, a folder or a whole project is exported; scenes,
    /// materials, prefabs and the game info are copied beside the exported assets.
    /// </summary>
    public class ExportService
    {
        /// <summary>
        /// The extension of an asset's info file.
        /// </summary>
        public const string InfoExtension = ".winfo";

        /// <summary>
        /// The extension of an exported asset.
        /// </summary>
        public const string OutputExtension = ".wpk";

        /// <summary>
        /// The extensions of the engine's own content files (scenes, materials, prefabs, game
        /// info), which are copied as they are.
        /// </summary>
        public static readonly string[] WaveExtensions = new string[] { ".wscene", ".wmat", ".wpref", ".wgame" };

        /// <summary>
        /// The source model extensions: glTF is read directly, the others are converted to glTF
        /// first.
        /// </summary>
        private static readonly string[] ModelExtensions = new string[] { ".gltf", ".glb", ".fbx", ".obj", ".dae" };

        /// <summary>
        /// The source sound extensions, converted by sox.
        /// </summary>
        private static readonly string[] SoundExtensions = new string[] { ".wav", ".ogg", ".mp3" };

        /// <summary>
        /// The tools the exporters start, beside this assembly.
        /// </summary>
        private static readonly string[] Tools = new string[] { "sox", "FBX2glTF" };

        private readonly bool force;

        private readonly string workingDirectory;

        private readonly List<IExporter> exporters;

        private readonly List<IPreprocessor> preprocessors;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportService"/> class.
        /// </summary>
        /// <param name="force">Whether assets are exported again even when their outputs are newer than their sources and info files.</param>
        /// <param name="workingDirectory">The directory relative paths are taken from; null for the current directory.</param>
        public ExportService(bool force, string workingDirectory)
        {
            this.force = force;
            this.workingDirectory = workingDirectory;
            this.exporters = new List<IExporter>()
            {
                new TextureExporter(),
                new CubeMapExporter(),
                new SpriteSheetExporter(),
                new SoundExporter(),
                new ModelExporter(),
                new FontExporter(),
            };
            this.preprocessors = new List<IPreprocessor>()
            {
                new TexturePreprocessor(),
            };

            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                foreach (string tool in Tools.Select(t => PathCombine(ProcessHelper.WORKING_DIRECTORY, t)).Where(File.Exists))
                {
                    ProcessHelper.SetExecutionPermissions(tool);
                }
            }
        }

        /// <summary>
        /// Combines two paths with forward slashes.
        /// </summary>
        /// <param name="path1">The first path.</param>
        /// <param name="path2">The second path.</param>
        /// <returns>The combined path.</returns>
        public static string PathCombine(string path1, string path2)
        {
            return Path.Combine(path1, path2).Replace('\\', '/');
        }

        /// <summary>
        /// Exports one asset, logging to the console, and writes the result file.
        /// </summary>
        /// <param name="input">The source asset, or its info file.</param>
        /// <param name="output">The output directory; null writes beside the source.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="profile">The profile name, or null.</param>
        /// <param name="exportResultPath">The result file to write, or null.</param>
        /// <param name="intermediateDir">The intermediate directory.</param>
        /// <param name="hidden">Whether the output is marked hidden.</param>
        /// <param name="projectPath">The project file, or null.</param>
        /// <returns>The result.</returns>
        public ExportResult ExportFile(string input, string output, PlatformType platform, string profile, string exportResultPath, string intermediateDir, bool hidden, string projectPath)
        {
            var logger = new ConsoleExporterLogger();
            ProjectModel project = projectPath != null ? this.LoadProject(this.ResolvePath(projectPath)) : null;
            string outputDirectory = output != null ? this.ResolvePath(output) : null;
            ExportResult result = this.ExportAsset(this.ResolvePath(input), outputDirectory, platform, profile, intermediateDir, hidden, project, logger);

            if (exportResultPath != null)
            {
                using (var stream = File.Create(this.ResolvePath(exportResultPath)))
                {
                    GetSerializer<ExportResult>().Serialize(stream, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Exports one asset from its info file.
        /// </summary>
        /// <param name="infoPath">The info file.</param>
        /// <param name="exportPath">The output directory.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="profile">The profile name, or null.</param>
        /// <param name="inplace">Whether the output is written beside the source instead.</param>
        /// <param name="sourcesDirectory">The project's assets folder; the project file is looked for there and above.</param>
        /// <param name="intermediateDirectory">The intermediate directory.</param>
        /// <returns>The result.</returns>
        public Task<ExportResult> ExportFile(string infoPath, string exportPath, PlatformType platform, string profile, bool inplace, string sourcesDirectory, string intermediateDirectory)
        {
            return Task.Run(() =>
            {
                ProjectModel project = this.FindProject(sourcesDirectory);
                return this.ExportAsset(this.ResolvePath(infoPath), inplace ? null : this.ResolvePath(exportPath), platform, profile, intermediateDirectory, false, project, new ConsoleExporterLogger());
            });
        }

        /// <summary>
        /// Exports every asset of a folder and its subfolders, and copies its content files.
        /// </summary>
        /// <param name="input">The folder.</param>
        /// <param name="output">The output folder, which gets the same subfolders.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="profile">The profile name, or null.</param>
        /// <param name="inplace">Whether the outputs are written beside their sources instead.</param>
        /// <param name="intermediateDir">The intermediate directory.</param>
        /// <param name="hidden">Whether the outputs are marked hidden.</param>
        /// <param name="project">The project, or null.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>The result of each asset.</returns>
        public Task<List<ExportResult>> ExportDirectory(string input, string output, PlatformType platform, string profile, bool inplace, string intermediateDir, bool hidden, ProjectModel project, IExporterLogger logger)
        {
            return Task.Run(() =>
            {
                var results = new List<ExportResult>();
                string directory = this.ResolvePath(input);
                if (!Directory.Exists(directory))
                {
                    logger.LogError($"The directory {input} does not exist");
                    return results;
                }

                string outputRoot = output != null && !inplace ? this.ResolvePath(output) : null;
                foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string relativeDirectory = Path.GetDirectoryName(file).Substring(directory.TrimEnd('/', '\\').Length).TrimStart('/', '\\');
                    string outputDirectory = outputRoot != null ? PathCombine(outputRoot, relativeDirectory) : null;
                    string extension = Path.GetExtension(file).ToLowerInvariant();

                    if (extension == InfoExtension)
                    {
                        results.Add(this.ExportAsset(file, outputDirectory, platform, profile, intermediateDir, hidden, project, logger));
                    }
                    else if (WaveExtensions.Contains(extension) && outputDirectory != null)
                    {
                        Directory.CreateDirectory(outputDirectory);
                        File.Copy(file, PathCombine(outputDirectory, Path.GetFileName(file)), true);
                        logger.LogMessage($"Copied {file}");
                    }
                }

                return results;
            });
        }

        /// <summary>
        /// Exports the assets folder of a project into the output folder (under the same name)
        /// and copies its game info file.
        /// </summary>
        /// <param name="input">The project file (.weproj), or the folder that holds it.</param>
        /// <param name="output">The output folder.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="profile">The profile name, or null.</param>
        /// <param name="inplace">Whether the outputs are written beside their sources instead.</param>
        /// <param name="intermediateDir">The intermediate directory.</param>
        /// <param name="hidden">Whether the outputs are marked hidden.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>The result of each asset.</returns>
        public async Task<List<ExportResult>> ExportProject(string input, string output, PlatformType platform, string profile, bool inplace, string intermediateDir, bool hidden, IExporterLogger logger)
        {
            string projectPath = this.ResolvePath(input);
            if (Directory.Exists(projectPath))
            {
                projectPath = Directory.GetFiles(projectPath, "*.weproj").FirstOrDefault();
            }

            if (projectPath == null || !File.Exists(projectPath))
            {
                logger.LogError($"The project {input} does not exist");
                return new List<ExportResult>();
            }

            ProjectModel project = this.LoadProject(projectPath);
            string projectDirectory = Path.GetDirectoryName(Path.GetFullPath(projectPath));
            string resourcesPath = string.IsNullOrEmpty(project.ResourcesPath) ? "Content" : project.ResourcesPath;
            string outputDirectory = output != null ? this.ResolvePath(output) : null;

            var results = await this.ExportDirectory(
                PathCombine(projectDirectory, resourcesPath),
                outputDirectory != null ? PathCombine(outputDirectory, resourcesPath) : null,
                platform,
                profile,
                inplace,
                intermediateDir,
                hidden,
                project,
                logger);

            if (!inplace && outputDirectory != null && !string.IsNullOrEmpty(project.GameInfoPath) && File.Exists(PathCombine(projectDirectory, project.GameInfoPath)))
            {
                string gameInfoOutput = PathCombine(outputDirectory, project.GameInfoPath);
                Directory.CreateDirectory(Path.GetDirectoryName(gameInfoOutput));
                File.Copy(PathCombine(projectDirectory, project.GameInfoPath), gameInfoOutput, true);
            }

            return results;
        }

        /// <summary>
        /// Fills a new asset model from its source file: the asset element with its default
        /// profile, and the thumbnail where the asset has one. Files of no known kind keep no
        /// asset element.
        /// </summary>
        /// <param name="model">The asset model, with its path.</param>
        /// <param name="intermediateDir">The intermediate directory.</param>
        public void PreprocessAsset(AssetModel model, string intermediateDir)
        {
            string extension = Path.GetExtension(model.Path).ToLowerInvariant();
            IPreprocessor preprocessor = this.preprocessors.FirstOrDefault(p => p.Extension.Contains(extension));
            if (preprocessor != null)
            {
                byte[] thumbnail;
                model.Asset = preprocessor.Preprocess(model, intermediateDir, out thumbnail);
                model.Thumbnail = thumbnail;
            }
            else if (ModelExtensions.Contains(extension))
            {
                model.Asset = new ModelExporterContext(model, model.Path, intermediateDir ?? Path.GetTempPath()).Preprocessor();
            }
            else if (SoundExtensions.Contains(extension))
            {
                model.Asset = new SoundModel();
                model.Asset.Profiles.Add(new SoundProfileModel());
                new SoundExporter().ReadSoundInfo(model.Path, (SoundModel)model.Asset);
            }
            else if (extension == ".cubemap" && Directory.Exists(model.Path))
            {
                // A new cube map keeps the size of its faces, in 8-bit RGBA.
                model.Asset = new CubeMapModel();
                model.Asset.Profiles.Add(new CubeMapProfileModel() { OutputFormat = TextureProfileModel.TextureOutputFormat.R8G8B8A8 });
            }
            else if (extension == ".spritesheet" && Directory.Exists(model.Path))
            {
                // A new sheet packs its folder's images with no size limit, in the texture's
                // default profile.
                model.Asset = new SpriteSheetModel() { ZipCompress = true, GenerateMipMaps = true, PremultipliedAlpha = true };
                model.Asset.Profiles.Add(new SpriteSheetProfileModel() { ScalingType = TextureProfileModel.TextureScalingType.Original, ScaledPercentage = 100, OutputFormat = TextureProfileModel.TextureOutputFormat.R8G8B8A8 });
            }
        }

        /// <summary>
        /// Generates the thumbnail of a source asset.
        /// </summary>
        /// <param name="path">The source asset.</param>
        /// <returns>The thumbnail (100x100 RGBA bytes), or null for assets without one.</returns>
        public byte[] GenerateThumbnail(string path)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            return this.preprocessors.FirstOrDefault(p => p.Extension.Contains(extension))?.GenerateThumbnail(path);
        }

        /// <summary>
        /// Exports one asset: reads its info file (or builds the model of a source without one),
        /// picks the exporter of its asset model and writes <c>name.ext.wpk</c> into the output
        /// directory, or beside the source when there is none.
        /// </summary>
        private ExportResult ExportAsset(string input, string outputDirectory, PlatformType platform, string profile, string intermediateDir, bool hidden, ProjectModel project, IExporterLogger logger)
        {
            string infoPath = input.EndsWith(InfoExtension, StringComparison.OrdinalIgnoreCase) ? input : input + InfoExtension;
            string assetPath = null;
            AssetModel model = null;
            var outputs = new List<AssetOutput>();

            try
            {
                if (File.Exists(infoPath))
                {
                    using (var stream = File.OpenRead(infoPath))
                    {
                        model = (AssetModel)SerializerFactory.GetSerializer<AssetModel>(SerializationType.DATACONTRACT).Deserialize(stream);
                    }
                }
                else if (File.Exists(input) || Directory.Exists(input))
                {
                    model = new AssetModel() { Path = input };
                    this.PreprocessAsset(model, intermediateDir);
                }
                else
                {
                    logger.LogError($"The asset {input} does not exist");
                    return new ExportResult(false, null, infoPath, null, outputs, false);
                }

                IExporter exporter = model.Asset != null ? this.exporters.FirstOrDefault(e => e.Type == model.Asset.GetType()) : null;
                if (exporter == null)
                {
                    logger.LogWarning($"No exporter for {infoPath}");
                    return new ExportResult(false, model, infoPath, null, outputs, false);
                }

                assetPath = Path.GetFullPath(exporter.GetAssetPathFromInfo(infoPath) ?? input);
                model.Path = assetPath;
                if (!File.Exists(assetPath) && !Directory.Exists(assetPath))
                {
                    logger.LogError($"The asset {assetPath} of {infoPath} does not exist");
                    return new ExportResult(false, model, infoPath, assetPath, outputs, false);
                }

                string directory = outputDirectory ?? Path.GetDirectoryName(assetPath);
                string outputPath = PathCombine(directory, Path.GetFileName(assetPath) + exporter.Extension);
                var output = new AssetOutput() { Path = outputPath, Assembly = exporter.ExportAssembly, ExportType = exporter.ExportType };

                if (!this.force && IsUpToDate(outputPath, assetPath, infoPath))
                {
                    logger.LogMessage($"{assetPath} is up to date");
                    outputs.Add(output);
                    return new ExportResult(true, model, infoPath, assetPath, outputs, true);
                }

                if (exporter.Export(model, assetPath, outputPath, platform, profile, hidden, project, intermediateDir ?? Path.GetTempPath()))
                {
                    outputs.Add(output);
                    logger.LogMessage($"Exported {assetPath} to {outputPath}");
                }

                return new ExportResult(true, model, infoPath, assetPath, outputs, false);
            }
            catch (Exception ex)
            {
                logger.LogError(new InvalidOperationException($"Error exporting {input}: {ex.Message}", ex));
                return new ExportResult(false, model, infoPath, assetPath, outputs, false);
            }
        }

        /// <summary>
        /// Whether an output exists and is newer than its source (every file of a source folder)
        /// and its info file.
        /// </summary>
        private static bool IsUpToDate(string outputPath, string assetPath, string infoPath)
        {
            if (!File.Exists(outputPath))
            {
                return false;
            }

            var sources = Directory.Exists(assetPath) ? Directory.GetFiles(assetPath).Append(assetPath) : new[] { assetPath };
            DateTime outputTime = File.GetLastWriteTimeUtc(outputPath);
            return sources.Append(infoPath).Where(p => File.Exists(p) || Directory.Exists(p)).All(p => File.GetLastWriteTimeUtc(p) <= outputTime);
        }

        /// <summary>
        /// Gets the serializer of the default serialization type, taking the data contract one
        /// (the format of info and project files) while no type is chosen.
        /// </summary>
        private static ISerializer GetSerializer<T>()
        {
            var type = SerializerFactory.DefaultSerializationType == SerializationType.AUTO ? SerializationType.DATACONTRACT : SerializerFactory.DefaultSerializationType;
            return SerializerFactory.GetSerializer<T>(type);
        }

        private ProjectModel LoadProject(string projectPath)
        {
            using (var stream = File.OpenRead(projectPath))
            {
                var project = (ProjectModel)SerializerFactory.GetSerializer<ProjectModel>(SerializationType.DATACONTRACT).Deserialize(stream);
                project.Path = projectPath;
                return project;
            }
        }

        /// <summary>
        /// Finds the project file in a folder or the nearest folder above it.
        /// </summary>
        private ProjectModel FindProject(string directory)
        {
            for (var folder = directory != null ? new DirectoryInfo(this.ResolvePath(directory)) : null; folder != null && folder.Exists; folder = folder.Parent)
            {
                var projectFile = folder.GetFiles("*.weproj").FirstOrDefault();
                if (projectFile != null)
                {
                    return this.LoadProject(projectFile.FullName);
                }
            }

            return null;
        }

        private string ResolvePath(string path)
        {
            return this.workingDirectory != null && !Path.IsPathRooted(path) ? PathCombine(this.workingDirectory, path) : path;
        }

        /// <summary>
        /// Logs to the console when the caller gives no logger.
        /// </summary>
        private class ConsoleExporterLogger : IExporterLogger
        {
            public void LogMessage(string message)
            {
                Console.WriteLine(message);
            }

            public void LogError(string message)
            {
                Console.Error.WriteLine(message);
            }

            public void LogError(Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
            }

            public void LogWarning(string message)
            {
                Console.WriteLine(message);
            }
        }
    }
}
