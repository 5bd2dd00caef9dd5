/*
 * Turns an image asset into the engine's texture format. ExportElement detects JPEG, PNG or TGA
 * from the first three bytes and loads the file as a bitmap. ExportBitmap writes a header with
 * pixel format, size, nine-patch data and sampler state, followed by the pixels of each mipmap
 * level. ExportBitmap is public because other exporters, such as the sprite sheet exporter, pass
 * it bitmaps they build themselves. Scaling, output format and mipmaps depend on the texture
 * profile, the asset model and the target platform, and ImageTools does the pixel conversion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using WaveEditor.Exporter.Shared.Utils;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;

namespace WaveEditor.Exporter.Exporters
{
    /// <summary>
    /// TextureExporter.
    /// </summary>
    public class TextureExporter : AExporter
    {
        /// <summary>
        /// The jpeg magic number.
        /// </summary>        
        private static readonly byte[] JPEGMAGICNUMBER = { 0xFF, 0xD8, 0xFF };

        /// <summary>
        /// The TGA magic number.
        /// </summary>
        private static readonly byte[] TGAMAGICNUMBER = { 0x00, 0x00, 0x02 };

        /// <summary>
        /// The PNG magic number.
        /// </summary>
        private static readonly byte[] PNGMAGICNUMBER = { 0x89, 0x50, 0x4E };

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public override Type Type
        {
            get { return typeof(TextureModel); }
        }

        /// <summary>
        /// Gets the type of the export.
        /// </summary>
        /// <value>The type of the export.</value>
        public override string ExportType
        {
            get { return "WaveEngine.Framework.Graphics.Texture2D"; }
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
        /// Exports the element.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="assetPath">The asset path.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="profileName">The profile name.</param>
        /// <param name="output">The output.</param>
        /// <param name="project">The project.</param>
        /// <param name="intermediateDirectory">The intermediate directory.</param>
        /// <returns>A value indicating whether the asset exported correctly.</returns>
        /// <exception cref="System.ArgumentException">
        /// asset must be of a valid Texture
        /// </exception>
        protected override bool ExportElement(AssetModel asset, string assetPath, PlatformType platform, string profileName, Stream output, ProjectModel project, string intermediateDirectory)
        {
            // Only TextureModel assets are accepted; any other asset throws before the file is
            // opened.
            if (!(asset.Asset is TextureModel))
            {
                throw new ArgumentException("asset must be of a valid Texture");
            }

            TextureModel model = asset.Asset as TextureModel;
            TextureProfileModel exportProperties = this.GetExportProfile(asset, profileName) as TextureProfileModel;
            if (exportProperties == null)
            {
                new ArgumentException(string.Format("Asset '{0}' does not have the platform '{1}'", assetPath, exportProperties));
            }

            byte[] magicNumber = new byte[3];
            using (Stream imageStream = File.OpenRead(assetPath))
            {
                // The three leading bytes choose the decoder; a signature that matches none of the
                // three makes the export return false instead of throwing.
                imageStream.Read(magicNumber, 0, 3);
                if (magicNumber.SequenceEqual(JPEGMAGICNUMBER) || magicNumber.SequenceEqual(PNGMAGICNUMBER))
                {
                    // Rewinds so System.Drawing decodes from the start of the file, including the
                    // bytes just read.
                    imageStream.Seek(0, SeekOrigin.Begin);
                    using (Bitmap image = (Bitmap)System.Drawing.Image.FromStream(imageStream))
                    {
                        this.ExportBitmap(platform, model, profileName, exportProperties, image, output, project);
                    }
                }
                else if (magicNumber.SequenceEqual(TGAMAGICNUMBER))
                {
                    // The TGA loader reads the file by path rather than from this stream, so the
                    // stream is closed first.
                    imageStream.Close();

                    Bitmap image = (Bitmap)Paloma.TargaImage.LoadTargaImage(assetPath);
                    this.ExportBitmap(platform, model, profileName, exportProperties, image, output, project);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Exports the bitmap.
        /// </summary>
        /// <param name="platform">The platform.</param>
        /// <param name="model">The texture model.</param>
        /// <param name="profileName">The profile name.</param>
        /// <param name="exportProfile">The export profile.</param>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        /// <param name="project">The project.</param>
        /// <exception cref="System.ArgumentNullException">
        /// input
        /// or
        /// output
        /// or
        /// model
        /// </exception>
        public void ExportBitmap(PlatformType platform, TextureModel model, string profileName, TextureProfileModel exportProfile, Bitmap input, Stream output, ProjectModel project)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            if (exportProfile == null)
            {
                throw new ArgumentNullException("model");
            }

            // Disposing the writer closes output, so callers can't write to the stream after this
            // method returns.
            using (BinaryWriter writer = new BinaryWriter(output))
            {
                Bitmap image = input;
                // The nine-patch scale factors below assume the crop leaves input.Width - 2 by
                // input.Height - 2 pixels, while the anchors are still read from the uncropped
                // input.
                if (model.NinePatchType == TextureModel.NinePatchTypes.FromTexture)
                {
                    // Crop ninepatch image to remove ninepatch info
                    image = WaveEditor.Extensions.Services.Exporters.ImageTools.CropImage(image, 1, 1);
                }

                Bitmap imageResized;
                // Percentage scales both sides by ScaledPercentage/100 and truncates: 50 percent
                // of 257 by 129 gives 128 by 64. Point uses ScaledWidth and ScaledHeight as given,
                // and any other scaling type keeps the image size.
                int width = image.Width;
                int height = image.Height;

                // Calculate the sizes                
                switch (exportProfile.ScalingType)
                {
                    case TextureProfileModel.TextureScalingType.Percentage:
                        width = (int)(image.Width * (exportProfile.ScaledPercentage / 100.0f));
                        height = (int)(image.Height * (exportProfile.ScaledPercentage / 100.0f));
                        break;
                    case TextureProfileModel.TextureScalingType.Point:
                        width = (int)(exportProfile.ScaledWidth);
                        height = (int)(exportProfile.ScaledHeight);
                        break;
                }

                // Resize the image
                imageResized = WaveEditor.Extensions.Services.Exporters.ImageTools.ResizeImage(image, width, height, model.PremultipliedAlpha);

                // color component swapping
                WaveEditor.Extensions.Services.Exporters.ImageTools.SwapComponents(ref imageResized);

                // Image to Alpha format
                // A8 and AI8 formats must be Alpha bitmap
                // DXT formats must be premultiply or compress it very bad :(
                WaveEditor.Extensions.Services.Exporters.ImageTools.ChangeToAlphaBitmap(ref imageResized, model.PremultipliedAlpha);

                //// Get mipmaps
                List<Size> mipmaps = new List<Size>();
                // The first entry is the scaled full size, and it is also the size written to the
                // header.
                mipmaps.Add(new Size(width, height));

                // On OpenGL platforms, mipmaps are kept only for square power-of-two sizes, even
                // when the model asks for them: 256 by 256 keeps them, 256 by 128 or 300 by 300
                // drops them.
                bool generateMipMaps = model.GenerateMipMaps;
                if (generateMipMaps && OpenGLPlatforms.Contains(platform))
                {
                    generateMipMaps = width == height && TextureExporter.IsPowerOfTwo((uint)width);
                }

                if (generateMipMaps)
                {
                    // Halves both sides until either reaches 1, rounding down: 8 by 4 gives 4 by
                    // 2, then 2 by 1, three levels with the base; 5 by 5 gives 2 by 2, then 1 by
                    // 1.
                    while (width > 1 && height > 1)
                    {
                        width /= 2;
                        height /= 2;

                        if (width < 1)
                        {
                            width = 1;
                        }

                        if (height < 1)
                        {
                            height = 1;
                        }

                        mipmaps.Add(new Size(width, height));
                    }
                }

                // Calculate the pixel format
                PixelFormat format = PixelFormat.R8G8B8A8_UNORM;
                // The descriptor supplies the compressed formats for DXT and DXTA; any output
                // format not listed keeps R8G8B8A8_UNORM.
                var profileDescriptor = this.GetProfileDescriptor(project, profileName, platform);
                switch (exportProfile.OutputFormat)
                {
                    case TextureProfileModel.TextureOutputFormat.Default:
                        if (platform == PlatformType.iOS || platform == PlatformType.Mac)
                        {
                            format = PixelFormat.PVR4BPP;
                        }
                        else
                        {
                            format = PixelFormat.RGBA_4444;
                        }

                        break;
                    case TextureProfileModel.TextureOutputFormat.Color:
                        format = PixelFormat.R8G8B8A8_UNORM;
                        break;
                    case TextureProfileModel.TextureOutputFormat.DXT:
                        format = profileDescriptor.NonAlphaCompressionFormat;
                        break;
                    case TextureProfileModel.TextureOutputFormat.DXTA:
                        format = profileDescriptor.AlphaCompressionFormat;
                        break;
                }

                // Header order: format, base width and height, nine-patch flag and data, sampler
                // fields (enums as ints, border color as an unsigned int), mipmap count, then each
                // level as byte length and bytes.
                writer.Write((int)format);

                // Export the main size
                writer.Write(mipmaps[0].Width);
                writer.Write(mipmaps[0].Height);

                // Export the ninepatch data:
                bool isNinePatch = model.NinePatchType == TextureModel.NinePatchTypes.FromTexture;
                writer.Write(isNinePatch);
                if (isNinePatch)
                {
                    // Maps the cropped source size to the resized image; a nine-patch source 102
                    // pixels wide resized to 200 gives scaleX 2.
                    var scaleX = (float)imageResized.Width / (input.Width - 2);
                    var scaleY = (float)imageResized.Height / (input.Height - 2);

                    // Each anchor list is written as a count followed by its entries; only the
                    // content area extraction receives the scale factors.
                    var extractedHorizontalPaddings = NinePatchPacker.SearchNinePatchPixelAnchors(input, 0, horizontalSearch: true);
                    writer.Write(extractedHorizontalPaddings.Count);
                    foreach (var anchor in extractedHorizontalPaddings)
                    {
                        writer.Write(anchor);
                    }

                    var extractedVerticalPaddings = NinePatchPacker.SearchNinePatchPixelAnchors(input, 0, horizontalSearch: false);
                    writer.Write(extractedVerticalPaddings.Count);
                    foreach (var anchor in extractedVerticalPaddings)
                    {
                        writer.Write(anchor);
                    }

                    var content = NinePatchPacker.ExtractContentArea(input, scaleX, scaleY);
                    writer.Write(content);
                }

                // Write the sampler state
                writer.Write((int)model.SamplerState.AddressU);
                writer.Write((int)model.SamplerState.AddressV);
                writer.Write((int)model.SamplerState.AddressW);
                writer.Write(model.SamplerState.BorderColor.ToUnsignedInt());
                writer.Write((int)model.SamplerState.ComparisonFunc);
                writer.Write((int)model.SamplerState.Filter);
                writer.Write(model.SamplerState.MaxAnisotropy);
                writer.Write(model.SamplerState.MaxLOD);
                writer.Write(model.SamplerState.MinLOD);
                writer.Write(model.SamplerState.MipLODBias);

                // Export the number of mipMaps to extract
                writer.Write(mipmaps.Count);

                // Export each mipmap:
                foreach (var textureSize in mipmaps)
                {
                    Bitmap mipmapResized;

                    // DXT textures must be multiple of 4.
                    if ((exportProfile.OutputFormat == TextureProfileModel.TextureOutputFormat.DXT
                         || exportProfile.OutputFormat == TextureProfileModel.TextureOutputFormat.DXTA)
                         && platform == PlatformType.iOS)
                    {
                        // For DXT output on iOS, a side smaller than 4 is stretched to 4, so a 2
                        // by 1 level is written as 4 by 4.
                        mipmapResized = WaveEditor.Extensions.Services.Exporters.ImageTools.ResizeImage(imageResized, textureSize.Width < 4 ? 4 : textureSize.Width, textureSize.Height < 4 ? 4 : textureSize.Height, model.PremultipliedAlpha);
                    }
                    else
                    {
                        mipmapResized = WaveEditor.Extensions.Services.Exporters.ImageTools.ResizeImage(imageResized, textureSize.Width, textureSize.Height, model.PremultipliedAlpha);
                    }

                    // Get RGBA image
                    var pixels = WaveEditor.Extensions.Services.Exporters.ImageTools.GetRGBABytes(mipmapResized, format);

                    // Write the pixel data
                    writer.Write(pixels.Length);
                    // Each level is prefixed with its length, since the byte count depends on the
                    // pixel format.
                    writer.Write(pixels, 0, pixels.Length);
                }
            }
        }

        /// <summary>
        /// Determines whether the specified x is power of two.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>
        ///   <c>true</c> if the specified x is power of two; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsPowerOfTwo(uint x)
        {
            // A power of two has a single set bit, so x & (x - 1) clears it and leaves 0: 64 & 63
            // is 0, while 96 & 95 is 64; zero is excluded by its own check.
            return (x != 0) && ((x & (x - 1)) == 0);
        }
    }
}
