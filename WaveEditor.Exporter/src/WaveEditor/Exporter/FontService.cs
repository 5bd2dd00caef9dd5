using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WaveEditor.Exporter.Utils;
using Color = WaveEngine.Common.Graphics.Color;

namespace WaveEditor.Exporter
{
    /// <summary>
    /// The fonts installed on the machine, read with FreeType: their families, the files of each
    /// family's styles, and a rendered sample of a font file.
    /// </summary>
    public class FontService
    {
        /// <summary>
        /// The text drawn in a font thumbnail.
        /// </summary>
        private const string ThumbnailText = "Aa";

        private static readonly string[] FontFileExtensions = new string[] { ".ttf", ".otf", ".ttc" };

        private Dictionary<string, List<FontInfo>> fontsByFamily;

        /// <summary>
        /// Gets the names of the installed font families, sorted.
        /// </summary>
        public IEnumerable<string> FontFamilies
        {
            get { return this.GetFonts().Keys.OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList(); }
        }

        /// <summary>
        /// Gets the styles of a font family and the file of each.
        /// </summary>
        /// <param name="fontFamily">The family name.</param>
        /// <returns>The styles, or null for an unknown family.</returns>
        public List<FontInfo> FontPathListByFontFamily(string fontFamily)
        {
            List<FontInfo> fonts;
            return this.GetFonts().TryGetValue(fontFamily, out fonts) ? fonts : null;
        }

        /// <summary>
        /// Renders a sample of a font, fitted into an image.
        /// </summary>
        /// <param name="fontPath">The font file.</param>
        /// <param name="fontSize">The font size in points.</param>
        /// <param name="color">The text colour.</param>
        /// <param name="width">The image width.</param>
        /// <param name="height">The image height.</param>
        /// <returns>The image file's bytes.</returns>
        public byte[] GetFontThumbnail(string fontPath, int fontSize, Color color, int width, int height)
        {
            var rasterizer = new FreeTypeFontRasterizer(fontPath, fontSize, FontHinter.Native);
            return rasterizer.RasterizeString(ThumbnailText, color, width, height);
        }

        /// <summary>
        /// Reads the family and style of every font file in the font folders, once.
        /// </summary>
        private Dictionary<string, List<FontInfo>> GetFonts()
        {
            if (this.fontsByFamily != null)
            {
                return this.fontsByFamily;
            }

            var fonts = new Dictionary<string, List<FontInfo>>();
            var manager = new FreeTypeManager();
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var folders = new[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                "/usr/share/fonts",
                "/usr/local/share/fonts",
                Path.Combine(home, ".local/share/fonts"),
            };

            foreach (string file in folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)).Distinct()
                .SelectMany(f => Directory.GetFiles(f, "*", SearchOption.AllDirectories))
                .Where(f => FontFileExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())))
            {
                try
                {
                    using (var face = manager.OpenFont(file))
                    {
                        List<FontInfo> styles;
                        if (!fonts.TryGetValue(face.FamilyName, out styles))
                        {
                            styles = new List<FontInfo>();
                            fonts.Add(face.FamilyName, styles);
                        }

                        styles.Add(new FontInfo() { Style = face.StyleName, Path = file });
                    }
                }
                catch (Exception)
                {
                    // A file FreeType cannot read is not a font.
                }
            }

            this.fontsByFamily = fonts;
            return fonts;
        }

        /// <summary>
        /// A style of a font family.
        /// </summary>
        public class FontInfo
        {
            /// <summary>
            /// Gets or sets the style name, such as Bold.
            /// </summary>
            public string Style { get; set; }

            /// <summary>
            /// Gets or sets the font file.
            /// </summary>
            public string Path { get; set; }
        }
    }
}
