/*
 * Exports a sprite sheet asset, kept as a directory with a .spritesheet suffix beside its info
 * file, as a single stream. That stream holds the named resource rectangles, then the named
 * animations, then the packed atlas as a texture block. ExportElement packs the directory's images
 * with ImagePacker into a bitmap of the sheet's Width and Height and writes both tables. It then
 * hands the bitmap to its own TextureExporter, which writes the texture data to the same output.
 * GetAssetPathFromInfo maps an info file to its sprite directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;

namespace WaveEditor.Exporter.Exporters
{
    /// <summary>
    /// SpriteSheetExporter
    /// </summary>
    public class SpriteSheetExporter : AExporter
    {
        /// <summary>
        /// The folder suffix for SpriteSheets
        /// </summary>
        private const string DIRECTORYSUFFIX = ".spritesheet";

        /// <summary>
        /// The texture exporter
        /// </summary>
        private TextureExporter textureExporter;

        /// <summary>
        /// Gets the type.
        /// </summary>
        public override Type Type
        {
            get { return typeof(SpriteSheetModel); }
        }

        /// <summary>
        /// Gets the type of the export.
        /// </summary>
        /// <value>The type of the export.</value>
        public override string ExportType
        {
            get { return "WaveEngine.Framework.Graphics.SpriteSheet"; }
        }

        /// <summary>
        /// Gets the export assembly.
        /// </summary>
        /// <value>The export assembly.</value>
        public override string ExportAssembly
        {
            get { return "WaveEngine.Framework"; }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteSheetExporter"/> class.
        /// </summary>
        public SpriteSheetExporter() : base()
        {
            // One TextureExporter per sprite sheet exporter, reused for every sheet's atlas.
            this.textureExporter = new TextureExporter();
        }

        /// <summary>
        /// Exports the element.
        /// </summary>
        /// <param name="assetInfo">The asset.</param>
        /// <param name="assetPath">The asset path.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="profileName">The profile name.</param>
        /// <param name="output">The output.</param>
        /// <param name="project">The project.</param>
        /// <param name="intermediateDirectory">The intermediate directory.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// input
        /// or
        /// output
        /// </exception>
        protected override bool ExportElement(AssetModel assetInfo, string assetPath, PlatformType platform, string profileName, Stream output, ProjectModel project, string intermediateDirectory)
        {
            if (assetInfo == null)
            {
                throw new ArgumentNullException("input");
            }

            if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            // The asset must be a SpriteSheetModel; a null Resources makes both tables empty.
            SpriteSheetModel spriteSheet = assetInfo.Asset as SpriteSheetModel;
            bool hasResources = spriteSheet.Resources != null;

            // The same profile is handed to ExportBitmap as a texture profile, so its scaling,
            // output format and mipmap rules also apply to the atlas.
            SpriteSheetProfileModel exportProperties = GetExportProfile(assetInfo, profileName) as SpriteSheetProfileModel;
            if (exportProperties == null)
            {
                throw new ArgumentNullException("exportProperties");
            }

            // Generate atlas
            ImagePacker packer = new ImagePacker();
            System.Drawing.Bitmap image = null;
            // A zero or negative Width or Height skips packing, so image stays null and no texture
            // block follows the tables.
            if (spriteSheet.Width > 0 && spriteSheet.Height > 0)
            {
                packer.GenerateImage(assetPath, spriteSheet.Resources, spriteSheet.Width, spriteSheet.Height, out image);
            }

            // Layout: resource count, then name and rectangle per resource, then animation count,
            // then name, First, Length and FramesPerSecond per animation. Both counts are written
            // in every branch, so the two tables are always present, though either may be empty.
            using (BinaryWriter writer = new BinaryWriter(output))
            {
                // SpriteSheet resources
                if (hasResources)
                {
                    writer.Write(spriteSheet.Resources.Count);
                    foreach (KeyValuePair<string, SpriteSheetResource> kvp in spriteSheet.Resources)
                    {
                        writer.Write(kvp.Key);
                        writer.Write(kvp.Value.Rectangle);
                    }

                    // SpriteSheet animations
                    if (spriteSheet.Animations != null)
                    {
                        writer.Write(spriteSheet.Animations.Count);
                        foreach (KeyValuePair<string, SpriteSheetAnimation> kvp in spriteSheet.Animations)
                        {
                            writer.Write(kvp.Key);
                            writer.Write(kvp.Value.First);
                            writer.Write(kvp.Value.Length);
                            writer.Write(kvp.Value.FramesPerSecond);
                        }
                    }
                    else
                    {
                        // Resources without animations still get a zero animation count, which
                        // keeps the layout fixed.
                        writer.Write(0);
                    }
                }
                else
                {
                    // With no resources, no animations are written either, even if Animations has
                    // entries.
                    writer.Write(0);
                    writer.Write(0);
                }

                // SpriteSheet texture
                if (image != null)
                {
                    // The texture data follows the tables in the same stream; ExportBitmap wraps
                    // the stream in its own BinaryWriter and disposes it.
                    this.textureExporter.ExportBitmap(platform, spriteSheet, profileName, exportProperties, image, output, project);
                }
            }

            return true;
        }

        /// <summary>
        /// Extracts the atlas images.
        /// </summary>
        /// <param name="assetPath">The asset path.</param>
        /// <returns></returns>
        private FileInfo[] ExtractAtlasImages (string assetPath)
        {
            DirectoryInfo dir = new DirectoryInfo(assetPath);
            return dir.GetFiles();
        }

        /// <summary>
        /// Gets the asset path from the info.
        /// </summary>
        /// <param name="infoPath">The information path.</param>
        /// <returns></returns>
        public override string GetAssetPathFromInfo(string infoPath)
        {
            // fileName drops only the info file's last extension, so the info file for directory
            // hero.spritesheet must be named hero.spritesheet plus one more extension; any other
            // name, or a directory that doesn't exist, gives null.
            var infoDirectory = Path.GetDirectoryName(infoPath);
            var fileName = Path.GetFileNameWithoutExtension(infoPath);
            var dirPath = ExportService.PathCombine(infoDirectory, fileName);
            if (Path.GetExtension(fileName) == DIRECTORYSUFFIX && Directory.Exists(dirPath))
            {
                return dirPath;
            }
            else
            {
                return null;
            }
        }
    }
}
