using System;
using System.Drawing;
using System.IO;
using System.Linq;
using WaveEditor.Extensions.Services.Exporters;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;

namespace WaveEditor.Exporter.Exporters
{
    /// <summary>
    /// Exports a cube map folder (<c>name.cubemap</c>) whose six faces are the images named
    /// posx, negx, posy, negy, posz and negz, all squares of one size, into the stream that
    /// <c>TextureCube.Load</c> reads: the format, the width, the height, the number of levels,
    /// then each face in that order with its length-prefixed pixels. The faces go through the
    /// texture exporter's image conversion.
    /// </summary>
    public class CubeMapExporter : AExporter
    {
        /// <summary>
        /// The names of the face files, in the order the cube map holds them.
        /// </summary>
        public static readonly string[] Faces = new string[] { "posx", "negx", "posy", "negy", "posz", "negz" };

        /// <summary>
        /// The folder suffix of cube maps.
        /// </summary>
        private const string DIRECTORYSUFFIX = ".cubemap";

        /// <summary>
        /// Gets the type.
        /// </summary>
        public override Type Type
        {
            get { return typeof(CubeMapModel); }
        }

        /// <summary>
        /// Gets the type of the export.
        /// </summary>
        public override string ExportType
        {
            get { return "WaveEngine.Framework.Graphics.TextureCube"; }
        }

        /// <summary>
        /// Gets the export assembly.
        /// </summary>
        public override string ExportAssembly
        {
            get { return "WaveEngine.Framework"; }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        /// <summary>
        /// Gets the asset path from the info: the cube map folder beside it.
        /// </summary>
        /// <param name="infoPath">The information path.</param>
        /// <returns>The folder, or null when there is none.</returns>
        public override string GetAssetPathFromInfo(string infoPath)
        {
            var dirPath = ExportService.PathCombine(Path.GetDirectoryName(infoPath), Path.GetFileNameWithoutExtension(infoPath));
            return Path.GetExtension(dirPath) == DIRECTORYSUFFIX && Directory.Exists(dirPath) ? dirPath : null;
        }

        /// <summary>
        /// Exports the element.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="assetPath">The cube map folder.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="profileName">The profile name.</param>
        /// <param name="output">The output.</param>
        /// <param name="project">The project.</param>
        /// <param name="intermediateDirectory">The intermediate directory.</param>
        /// <returns>A value indicating whether the asset exported correctly.</returns>
        /// <exception cref="InvalidOperationException">A face is missing, or the faces are not squares of one size.</exception>
        protected override bool ExportElement(AssetModel asset, string assetPath, PlatformType platform, string profileName, Stream output, ProjectModel project, string intermediateDirectory)
        {
            var exportProfile = this.GetExportProfile(asset, profileName) as CubeMapProfileModel;
            if (exportProfile == null)
            {
                throw new ArgumentException(string.Format("Asset '{0}' does not have a cube map profile", assetPath));
            }

            var faces = new Bitmap[Faces.Length];
            try
            {
                for (int i = 0; i < Faces.Length; i++)
                {
                    string file = Directory.GetFiles(assetPath, Faces[i] + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
                    if (file == null)
                    {
                        throw new InvalidOperationException(string.Format("The cube map {0} has no {1} face", assetPath, Faces[i]));
                    }

                    faces[i] = new Bitmap(file);
                }

                if (faces.Any(f => f.Width != f.Height || f.Width != faces[0].Width))
                {
                    throw new InvalidOperationException(string.Format("The faces of the cube map {0} must be squares of one size: {1}", assetPath, string.Join(", ", faces.Select((f, i) => string.Format("{0} is {1}x{2}", Faces[i], f.Width, f.Height)))));
                }

                int size = exportProfile.Size > 0 ? exportProfile.Size : faces[0].Width;
                PixelFormat format = PixelFormat.R8G8B8A8;
                if (exportProfile.OutputFormat == TextureProfileModel.TextureOutputFormat.DXT)
                {
                    format = this.GetProfileDescriptor(project, profileName, platform).NonAlphaCompressionFormat;
                }
                else if (exportProfile.OutputFormat == TextureProfileModel.TextureOutputFormat.DXTA)
                {
                    format = this.GetProfileDescriptor(project, profileName, platform).AlphaCompressionFormat;
                }

                using (var writer = new BinaryWriter(output))
                {
                    writer.Write((int)format);
                    writer.Write(size);
                    writer.Write(size);
                    writer.Write(1);

                    foreach (Bitmap face in faces)
                    {
                        Bitmap image = ImageTools.ResizeImage(face, size, size, false);
                        ImageTools.SwapComponents(ref image);
                        byte[] pixels = ImageTools.GetRGBABytes(image, format);
                        image.Dispose();
                        writer.Write(pixels.Length);
                        writer.Write(pixels);
                    }
                }
            }
            finally
            {
                foreach (Bitmap face in faces.Where(f => f != null))
                {
                    face.Dispose();
                }
            }

            return true;
        }
    }
}
