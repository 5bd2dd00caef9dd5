using System;
using System.Drawing;
using System.IO;
using WaveEditor.Extensions.Services.Exporters;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using Bitmap = System.Drawing.Bitmap;

namespace WaveEditor.Exporter.Preprocessor
{
    /// <summary>
    /// Texture Preprocessor class
    /// </summary>
    public class TexturePreprocessor : IPreprocessor
    {
        /// <summary>
        /// Thumbnail dimensions
        /// </summary>
        private const int THUMBNAILSIZE = 100;

        /// <summary>
        /// Asset extension
        /// </summary>
        public static readonly string[] TextureExtension = new[] { ".jpg", ".jpeg", ".tga", ".png" };

        /// <summary>
        /// Gets the extension list that this preprocessor works.
        /// </summary>
        /// <value>
        /// The extension.
        /// </value>
        public string[] Extension
        {
            get
            {
                // This returns the shared static array, so a change made through it affects every
                // caller.
                return TexturePreprocessor.TextureExtension;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance uses directory.
        /// </summary>
        /// <value><c>true</c> if this instance uses directory; otherwise, <c>false</c>.</value>
        public bool UsesDirectory
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the type that this preprocessor generates.
        /// </summary>
        /// <value>
        /// The type of the preprocessor.
        /// </value>
        public Type PreprocessorType
        {
            get { return typeof(TextureModel); }
        }

        /// <summary>
        /// Preprocess the specified assetModel to generate a runtime representation of the asset.
        /// </summary>
        /// <param name="assetModel">The asset model.</param>
        /// <param name="intermediateDirectory">The intermediate directory.</param>
        /// <param name="thumbnail">The thumbnail buffer (if this asset supports it, if not is null).</param>
        /// <returns>
        /// The asset element asset element.
        /// </returns>
        /// <exception cref="System.ArgumentException">Asset format not supported</exception>
        public AssetElement Preprocess(AssetModel assetModel, string intermediateDirectory, out byte[] thumbnail)
        {
            // The extension is lower-cased first, so "Hero.PNG" loads like "hero.png". Anything
            // outside the three branches below throws ArgumentException.
            string extension = Path.GetExtension(assetModel.Path).ToLowerInvariant();
            Bitmap bitmap = null;
            if (extension == ".jpg" || extension == ".jpeg" || extension == ".png")
            {
                using (var stream = File.OpenRead(assetModel.Path))
                using (var image = Image.FromStream(stream))
                {
                    bitmap = new Bitmap(image);
                }
            }
            else if (extension == ".tga")
            {
                bitmap = Paloma.TargaImage.LoadTargaImage(assetModel.Path);
            }
            else
            {
                throw new ArgumentException(string.Format("{0} is not a valid texture", Path.GetFileName(assetModel.Path)));
            }

            // A file name ending in ".9" before its extension marks a nine-patch. For example
            // "button.9.png" gives "button.9". Such textures get a clamp sampler instead of
            // repeat.
            var isPatch9 = Path.GetFileNameWithoutExtension(assetModel.Path).ToLowerInvariant().EndsWith(".9");

            ////Build the asset
            var textureModel = new TextureModel
                                {
                                    ZipCompress = true,
                                    Width = bitmap.Width,
                                    Height = bitmap.Height,
                                    GenerateMipMaps = true,
                                    PremultipliedAlpha = true,
                                    AntialiasType = TextureModel.TextureAntialiasType.Smooth,
                                    SamplerMode = isPatch9 ? SamplerStateEnum.LinearClamp : SamplerStateEnum.LinearRepeat,
                                    NinePatchType = isPatch9 ? TextureModel.NinePatchTypes.FromTexture : TextureModel.NinePatchTypes.None
                                };

            ////Default profile
            var profile = new TextureProfileModel
                            {
                                ScalingType = TextureProfileModel.TextureScalingType.Original,
                                ScaledPercentage = 100,
                                ScaledWidth = bitmap.Width,
                                ScaledHeight = bitmap.Height,
                                OutputFormat = TextureProfileModel.TextureOutputFormat.R8G8B8A8,
                            };

            // The default profile keeps the source size. ScaledWidth and ScaledHeight copy the
            // bitmap's dimensions at 100 percent.
            textureModel.Profiles.Add(profile);

            ////Build the thumbnail
            var thumbnailBitmap = ImageTools.ResizeImage(bitmap, TexturePreprocessor.THUMBNAILSIZE, TexturePreprocessor.THUMBNAILSIZE, false);
            // Order matters here. Components are swapped on the resized copy before its bytes are
            // read in R8G8B8A8 order.
            ImageTools.SwapComponents(ref thumbnailBitmap);
            thumbnail = ImageTools.GetRGBABytes(thumbnailBitmap, PixelFormat.R8G8B8A8);

            return textureModel;
        }

        /// <summary>
        /// Generates the thumbnail from the source assets
        /// </summary>
        /// <param name="assetPath">Path to the asset to get the thumbnail</param>
        /// <returns>Byte array with the thumbnail info</returns>
        public byte[] GenerateThumbnail(string assetPath)
        {
            // This repeats the loading rules of Preprocess. The two must stay in step so that
            // every extension Preprocess accepts also gets a thumbnail here.
            string extension = Path.GetExtension(assetPath).ToLowerInvariant();
            Bitmap bitmap = null;
            if (extension == ".jpg" || extension == ".jpeg" || extension == ".png")
            {
                using (var stream = File.OpenRead(assetPath))
                using (var image = Image.FromStream(stream))
                {
                    bitmap = new Bitmap(image);
                }
            }
            else if (extension == ".tga")
            {
                bitmap = Paloma.TargaImage.LoadTargaImage(assetPath);
            }
            else
            {
                throw new ArgumentException(string.Format("{0} is not a valid texture", Path.GetFileName(assetPath)));
            }

            // Build the thumbnail
            var thumbnailBitmap = ImageTools.ResizeImage(bitmap, TexturePreprocessor.THUMBNAILSIZE, TexturePreprocessor.THUMBNAILSIZE, false);
            ImageTools.SwapComponents(ref thumbnailBitmap);
            return ImageTools.GetRGBABytes(thumbnailBitmap, PixelFormat.R8G8B8A8);
        }
    }
}
