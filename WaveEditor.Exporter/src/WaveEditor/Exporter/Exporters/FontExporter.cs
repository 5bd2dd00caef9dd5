using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using WaveEditor.Exporter.Utils;
using WaveEditor.Extensions.Services.Exporters;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using Color = WaveEngine.Common.Graphics.Color;
using PixelFormat = WaveEngine.Common.Graphics.PixelFormat;
using Rectangle = WaveEngine.Common.Math.Rectangle;

namespace WaveEditor.Exporter.Exporters
{
    /// <summary>
    /// FontExporter: rasterizes the font model's characters from its font file with FreeType,
    /// packs the glyphs into one sheet and writes the sprite font in the order
    /// <see cref="SpriteFont.Load"/> reads it.
    /// </summary>
    public class FontExporter : AExporter
    {
        /// <summary>
        /// The printable ASCII characters, from space to tilde.
        /// </summary>
        private static readonly string AsciiCharacters = new string(Enumerable.Range(32, 95).Select(c => (char)c).ToArray());

        /// <summary>
        /// Gets the type.
        /// </summary>
        public override Type Type
        {
            get { return typeof(FontModel); }
        }

        /// <summary>
        /// Gets the type of the export.
        /// </summary>
        public override string ExportType
        {
            get { return "WaveEngine.Framework.Graphics.SpriteFont"; }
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
        /// Gets the font file of an info file: the info path without its suffix, also when no
        /// such file exists, so that the export reports the font file missing.
        /// </summary>
        /// <param name="infoPath">The info path.</param>
        /// <returns>The font file, or null for a path without the info suffix.</returns>
        public override string GetAssetPathFromInfo(string infoPath)
        {
            return infoPath.EndsWith(this.Suffix, StringComparison.OrdinalIgnoreCase) ? infoPath.Substring(0, infoPath.Length - this.Suffix.Length) : null;
        }

        /// <summary>
        /// Exports the element: the sheet (premultiplied white glyphs), then for each character
        /// its rectangle in the sheet, its offset and size in the line, the characters, the line
        /// spacing, the spacing, the bearings and advance, and the default character when the set
        /// holds it.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="assetPath">The font file.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="profileName">The profile name.</param>
        /// <param name="output">The output.</param>
        /// <param name="project">The project.</param>
        /// <param name="intermediateDirectory">The intermediate directory, where the glyph images are packed.</param>
        /// <returns>A value indicating whether the asset exported correctly.</returns>
        /// <exception cref="InvalidOperationException">The characters give no glyph to pack.</exception>
        protected override bool ExportElement(AssetModel asset, string assetPath, PlatformType platform, string profileName, Stream output, ProjectModel project, string intermediateDirectory)
        {
            if (!(asset.Asset is FontModel))
            {
                throw new ArgumentException("asset must be of a valid Font");
            }

            FontModel font = asset.Asset as FontModel;
            string characters = font.CharacterSet == FontModel.FontSet.Custom ? font.CustomSet ?? string.Empty : AsciiCharacters;
            var rasterizer = new FreeTypeFontRasterizer(assetPath, font.FontSize, FontHinter.Native);
            string glyphFolder = ExportService.PathCombine(intermediateDirectory, "Cache/Fonts/" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(glyphFolder);

            try
            {
                // Each glyph with a bitmap (whitespace has none) is packed from an image named
                // after its character code.
                foreach (char character in characters)
                {
                    using (Bitmap glyph = rasterizer.Rasterize(character, Color.White, false))
                    {
                        glyph?.Save(ExportService.PathCombine(glyphFolder, (int)character + ".png"), ImageFormat.Png);
                    }
                }

                var packer = new ImagePacker();
                Dictionary<string, SpriteSheetResource> glyphs = null;
                int width = 0, height = 0;
                int result = packer.Pack(Directory.GetFiles(glyphFolder), true, false, 0, 0, 1, false, ref glyphs, ref width, ref height);
                if (result != 0)
                {
                    throw new InvalidOperationException($"The characters of {assetPath} were not packed: {(FailCode)result}");
                }

                packer.GenerateImage(glyphFolder, glyphs, width, height, out Bitmap sheet);
                using (sheet)
                using (var writer = new BinaryWriter(output))
                {
                    byte[] pixels = ImageTools.GetRGBABytes(sheet, PixelFormat.R8G8B8A8);
                    for (int i = 0; i < pixels.Length; i += 4)
                    {
                        pixels[i] = pixels[i + 1] = pixels[i + 2] = pixels[i + 3];
                    }

                    writer.Write(width);
                    writer.Write(height);
                    writer.Write((int)PixelFormat.R8G8B8A8);
                    writer.Write(pixels.Length);
                    writer.Write(pixels);

                    var rectangles = characters.Select(c => glyphs.TryGetValue(((int)c).ToString(), out SpriteSheetResource glyph) ? glyph.Rectangle : default(Rectangle)).ToList();
                    var offsets = characters.Select(c => rasterizer.GetOffset(c, FontOrigin.UpperEnd)).ToList();
                    writer.Write(characters.Length);
                    rectangles.ForEach(writer.Write);
                    writer.Write(characters.Length);
                    for (int i = 0; i < characters.Length; i++)
                    {
                        writer.Write(new Rectangle(0, offsets[i].Y, rectangles[i].Width, rectangles[i].Height));
                    }

                    writer.Write(characters.Length);
                    characters.ToList().ForEach(writer.Write);
                    writer.Write(rasterizer.LineHeight);
                    writer.Write((float)font.Spacing);

                    // The advance of a space grows by the inner spacing, the space between words.
                    writer.Write(characters.Length);
                    for (int i = 0; i < characters.Length; i++)
                    {
                        int advance = rasterizer.GetAdvancement(characters[i]).X + (characters[i] == ' ' ? font.InnerSpacing : 0);
                        writer.Write(new Vector3(offsets[i].X, rectangles[i].Width, advance - offsets[i].X - rectangles[i].Width));
                    }

                    bool hasDefaultCharacter = characters.IndexOf(font.DefaultCharacter) >= 0;
                    writer.Write(hasDefaultCharacter);
                    if (hasDefaultCharacter)
                    {
                        writer.Write(font.DefaultCharacter);
                    }
                }

                return true;
            }
            finally
            {
                Directory.Delete(glyphFolder, true);
            }
        }
    }
}
