/*
 * Wraps a FreeType face through SharpFont to measure characters and rasterize them into
 * System.Drawing bitmaps. FreeTypeFontProcessor opens and sizes the face and remembers which
 * character sits in the face's single glyph slot; every measuring or drawing call goes through
 * LoadCharacter first, because the slot holds only the most recently loaded glyph.
 * FreeTypeFontRasterizer builds on that to turn one character's coverage bitmap into a coloured
 * ARGB bitmap, lay a whole string out on a common baseline, and report offsets and advances.
 * FreeType's 26.6 fixed-point values become pixels by shifting right 6 or dividing by 64.
 */
using System;
using System.Drawing;
using SharpFont;
using WaveEngine.Common.Graphics;
using Color = WaveEngine.Common.Graphics.Color;

namespace WaveEditor.Exporter.Utils
{
    /// <summary>
    /// Font Processor class.
    /// </summary>
    public class FreeTypeFontProcessor
    {
        private FreeTypeManager freeTypeManager;
        protected Face freeTypeFace;

        /// <summary>
        /// Character whose glyph is in the face's slot; it is null before the first load and after
        /// a failed one, so the next call loads again.
        /// </summary>
        private char? loadedGlyph;

        private LoadFlags loadFlags;

        /// <summary>
        /// Line height.
        /// </summary>
        public int LineHeight
        {
            get
            {
                // face.Height is in font units; MulFix with the vertical scale gives 26.6 pixels,
                // and >> 6 drops the fraction, so 1216 (19.0 in 26.6) becomes 19.
                return FT.MulFix((int)this.freeTypeFace.Height, this.freeTypeFace.Size.Metrics.ScaleY).Value >> 6;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FreeTypeFontProcessor" /> class.
        /// </summary>
        /// <param name="fontName">Name of the font.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="hinter">Hinter type</param>
        public FreeTypeFontProcessor(string fontName, float fontSize, FontHinter hinter)
        {
            this.freeTypeManager = new FreeTypeManager();
            this.freeTypeFace = this.freeTypeManager.OpenFont(fontName);
            // The size is passed in 26.6 fixed point, so 12 becomes 768; a width of 0 tells
            // FreeType to use the height for both axes, at 96 dpi horizontally and vertically.
            this.freeTypeFace.SetCharSize(Fixed26Dot6.FromRawValue(0), Fixed26Dot6.FromRawValue((int)(fontSize * 64.0f)), 96, 96);

            // Render makes LoadGlyph produce the bitmap as well; the switch below only adds a
            // hinting choice.
            this.loadFlags = LoadFlags.Render;

            switch (hinter)
            {
                case FontHinter.Disable: this.loadFlags |= LoadFlags.NoHinting; break;
                // Unknown hinter values fall through to Native and add no flag.
                default:
                case FontHinter.Native: break;
                case FontHinter.AutoHinter: this.loadFlags |= LoadFlags.ForceAutohint; break;
            }
        }

        /// <summary>
        /// Releases the native face, and clearing the field prevents a second Dispose on the same
        /// face.
        /// </summary>
        ~FreeTypeFontProcessor()
        {
            if (this.freeTypeFace != null)
            {
                this.freeTypeFace.Dispose();
                this.freeTypeFace = null;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the kerning.
        /// </summary>
        /// <param name="leftCharacter">Left character.</param>
        /// <param name="rightCharacter">Right character.</param>
        /// <returns>Kerning value.</returns>
        public PointF GetKerning(char leftCharacter, char rightCharacter)
        {
            // Kerning comes back in 26.6 units, and dividing by 64 keeps the fraction, so 96
            // becomes 1.5 pixels.
            var kerning = this.freeTypeFace.GetKerning((uint)leftCharacter, (uint)rightCharacter, KerningMode.Default);

            return new PointF((float)kerning.X / 64.0f, (float)kerning.Y / 64.0f);
        }

        /// <summary>
        /// Reports only the rendered bitmap's width and rows at origin 0, without bearing or
        /// advance.
        /// </summary>
        public Rectangle MeasureCharacter(char character)
        {
            this.LoadCharacter(character);

            var bitmap = this.freeTypeFace.Glyph.Bitmap;

            return new Rectangle(0, 0, bitmap.Width, bitmap.Rows);
        }

        protected void LoadCharacter(char character)
        {
            try
            {
                // Asking again for the cached character skips the FreeType calls, since the slot
                // still holds its glyph as long as nothing else was loaded in between.
                if (this.loadedGlyph.HasValue && this.loadedGlyph.Value == character)
                {
                    return;
                }

                uint glyphIndex = this.freeTypeFace.GetCharIndex(character);
                this.freeTypeFace.LoadGlyph(glyphIndex, this.loadFlags, LoadTarget.Normal);

                this.freeTypeFace.Glyph.RenderGlyph(RenderMode.Normal);
                this.loadedGlyph = character;
            }
            catch (Exception)
            {
                // The failure is swallowed, so callers go on to read whatever glyph the slot still
                // holds; clearing the cache forces the next call to retry.
                this.loadedGlyph = null;
            }
        }
    }

    /// <summary>
    /// Resterizer.
    /// </summary>
    public class FreeTypeFontRasterizer : FreeTypeFontProcessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FreeTypeFontRasterizer" /> class.
        /// </summary>
        /// <param name="fontDescription">Font description</param>
        /// <param name="fontSize">Font size</param>
        /// <param name="hinter">Hinter type</param>
        public FreeTypeFontRasterizer(string fontDescription, float fontSize, FontHinter hinter)
            : base(fontDescription, fontSize, hinter)
        {
        }

        /// <summary>
        /// Rasterize the specified character
        /// </summary>
        /// <param name="character">Character to rasterize</param>
        /// <param name="color">The color.</param>
        /// <param name="premultiplyAlpha">enable premultiply alpha</param>
        /// <returns>
        /// Rasterized character
        /// </returns>
        public unsafe Bitmap Rasterize(char character, Color color, bool premultiplyAlpha = true)
        {
            this.LoadCharacter(character);

            var freeTypeBitmap = this.freeTypeFace.Glyph.Bitmap;

            // Glyphs with no pixels, such as whitespace, return null instead of an empty bitmap.
            if (freeTypeBitmap.Width > 0 && freeTypeBitmap.Rows > 0)
            {
                var characterBitmap = new Bitmap(freeTypeBitmap.Width, freeTypeBitmap.Rows, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                for (int y = 0; y < freeTypeBitmap.Rows; y++)
                {
                    // Pitch is the byte stride between rows and can exceed Width, so each row is
                    // addressed from the buffer start; each byte is one pixel's coverage from 0 to
                    // 255.
                    var rowPtr = (byte*)(freeTypeBitmap.Buffer + (freeTypeBitmap.Pitch * y));

                    for (int x = 0; x < freeTypeBitmap.Width; x++)
                    {
                        var alpha = rowPtr[x];
                        // Coverage becomes alpha; with premultiplyAlpha each channel is scaled by
                        // it, so coverage 128 and red 255 give red 128; otherwise the colour stays
                        // full and only alpha varies.
                        var pixelRed = premultiplyAlpha ? (byte)(alpha * (color.R / 255.0f)) : color.R;
                        var pixelGreen = premultiplyAlpha ? (byte)(alpha * (color.G / 255.0f)) : color.G;
                        var pixelBlue = premultiplyAlpha ? (byte)(alpha * (color.B / 255.0f)) : color.B;

                        characterBitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(alpha, pixelRed, pixelGreen, pixelBlue));
                    }
                }

                return characterBitmap;
            }

            return null;
        }

        /// <summary>
        /// Rasterize sting of text.
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="color">Color</param>
        /// <param name="textureWidth">Texture width</param>
        /// <param name="textureHeight">reference to Output texture height</param>
        /// <param name="premultiplyAlpha">Premultiply alpha</param>
        /// <returns>Output color</returns>
        public byte[] RasterizeString(string text, Color color, int textureWidth = 0, int textureHeight = 0, bool premultiplyAlpha = true)
        {
            var top = 0;
            var bottom = 0;
            var textWidth = 0;

            // Both maps hold one entry per distinct drawable character, so repeated characters are
            // rasterized once.
            var characters = new System.Collections.Generic.Dictionary<char, Bitmap>();
            var glyphSlots = new System.Collections.Generic.Dictionary<char, GlyphSlot>();

            // rasterize each distinct character, leaving out those not supported
            foreach (var character in text)
            {
                Bitmap charRasterized;
                GlyphSlot slot;

                // Characters with no bitmap are never stored, and both passes step over them by
                // their advance, so the widths agree.
                if (!characters.ContainsKey(character))
                {
                    charRasterized = this.Rasterize(character, color, premultiplyAlpha);
                    slot = this.freeTypeFace.Glyph;

                    if (charRasterized != null)
                    {
                        characters[character] = charRasterized;
                        glyphSlots[character] = slot;
                    }
                    else
                    {
                        textWidth += this.GetAdvancement(character).X;
                        continue;
                    }
                }
                else
                {
                    // The slot reads the face's current glyph, which an advance may have replaced.
                    this.LoadCharacter(character);
                    charRasterized = characters[character];
                    slot = glyphSlots[character];
                }

                // BitmapTop is the glyph's height above the baseline, so top ends as the tallest
                // ascent and bottom as the deepest descent; a glyph 14 rows high with BitmapTop 10
                // has 4 rows below.
                var leftSideBearing = slot.BitmapLeft;
                var ascender = slot.BitmapTop;
                var bottomPad = charRasterized.Height - ascender;

                if (top < ascender)
                {
                    top = ascender;
                }

                if (bottom < bottomPad)
                {
                    bottom = bottomPad;
                }

                // A drawn glyph steps the width by its bitmap width plus its left bearing, not by
                // its FreeType advance, and the second pass uses the same step.
                textWidth += charRasterized.Width + leftSideBearing;
            }

            // Empty text, or text with no drawable glyph, gives zero height, and the Bitmap
            // constructor throws on that.
            var textureData = new Bitmap(textWidth, top + bottom);
            byte[] rawData;

            try
            {
                using (var textDrawer = Graphics.FromImage(textureData))
                {
                    var index = 0;

                    foreach (var character in text)
                    {
                        if (characters.ContainsKey(character))
                        {
                            this.LoadCharacter(character);
                            var charRasterized = characters[character];
                            var slot = glyphSlots[character];

                            // dy puts every glyph's baseline on row top: with top 12 and BitmapTop
                            // 9 the glyph starts at row 3.
                            var dx = slot.BitmapLeft + index;
                            var dy = top - slot.BitmapTop;

                            textDrawer.DrawImage(charRasterized, dx, dy);

                            index += charRasterized.Width + slot.BitmapLeft;
                        }
                        else
                        {
                            index += this.GetAdvancement(character).X;
                        }
                    }
                }

                rawData = new byte[4 * textureData.Width * textureData.Height];
                Bitmap bitmapToConvert;
                // Scaling happens only when both target sizes are positive; otherwise the texture
                // keeps the text's own size.
                if (textureWidth > 0 && textureHeight > 0)
                {
                    var rateX = (float)textureWidth / textureData.Width;
                    var rateY = (float)textureHeight / textureData.Height;
                    // The smaller ratio keeps the aspect, and the offsets centre the result: text
                    // 200×50 fitted into 100×100 gives rate 0.5, drawn at 100×25 with dx 0 and dy
                    // 37.5.
                    var rate = rateX < rateY ? rateX : rateY;

                    var stretched = new Bitmap(textureWidth, textureHeight);
                    var dx = (textureWidth - (textureData.Width * rate)) * 0.5f;
                    var dy = (textureHeight - (textureData.Height * rate)) * 0.5f;

                    using (var textStretched = Graphics.FromImage(stretched))
                    {
                        textStretched.DrawImage(textureData, dx, dy, textureData.Width * rate, textureData.Height * rate);
                        bitmapToConvert = stretched;
                    }
                }
                else
                {
                    bitmapToConvert = textureData;
                }
                
                var converter = new ImageConverter();
                // ImageConverter saves the bitmap as an encoded image stream, so the returned
                // bytes are not raw ARGB pixels in row order.
                rawData = (byte[])converter.ConvertTo(bitmapToConvert, typeof(byte[]));
            }
            finally
            {
                textureData?.Dispose();
            }

            return rawData;
        }

        /// <summary>
        /// Uses premultiplied alpha, the Rasterize default, and the same converter as
        /// RasterizeString.
        /// </summary>
        public byte[] RasterizeBytes(char character, Color color)
        {
            Bitmap closestValue = this.Rasterize(character, color);
            var converter = new ImageConverter();
            return (byte[])converter.ConvertTo(closestValue, typeof(byte[]));
        }

        public System.Drawing.Point GetOffset(char character, FontOrigin origin)
        {
            this.LoadCharacter(character);

            int offsetY;
            // UpperEnd measures from the line top using the ascender, so ascender 15 and BitmapTop
            // 11 give 4. BaseLine measures from the baseline.
            switch (origin)
            {
                case FontOrigin.UpperEnd: offsetY = this.freeTypeFace.Size.Metrics.Ascender.Value >> 6; break;
                case FontOrigin.BaseLine:
                default: offsetY = 0; break;
            }

            // For BaseLine the y offset is minus BitmapTop, so a glyph rising 11 pixels above the
            // baseline gets -11.
            return new System.Drawing.Point(this.freeTypeFace.Glyph.BitmapLeft, offsetY - this.freeTypeFace.Glyph.BitmapTop); 
        }

        public System.Drawing.Point GetAdvancement(char character)
        {
            this.LoadCharacter(character);

            // The >> 6 floors the 26.6 advance to whole pixels, so 496 (7.75) becomes 7, and that
            // fraction is dropped again for each character of a string.
            return new System.Drawing.Point(this.freeTypeFace.Glyph.Advance.X.Value >> 6, this.freeTypeFace.Glyph.Advance.Y.Value >> 6);
        }
    }
}
