/*
 * Bitmap font loaded from a binary asset. Load reads the atlas texture and uploads it, then reads
 * glyph rectangles, cropping rectangles, the character map, line spacing and spacing,
 * per-character kerning vectors and an optional default character, in that fixed order. The
 * character map, cropping and kerning arrays share one index, which GetIndexForCharacter finds and
 * caches per character. MeasureString walks a string through those arrays to compute its width and
 * height.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Graphics
{
    public sealed class SpriteFont : ILoadable<GraphicsDevice>, ILoadable
    {
        private Texture2D fontTexture;
        private Rectangle[] glyphs;
        private Rectangle[] cropping;
        private Vector3[] kerning;
        private char[] characterMap;
        private int lineSpacing;
        private float spacing;
        private char? defaultCharacter;
        /// <summary>
        /// Maps characters already found in characterMap to their index; only successful searches
        /// are stored.
        /// </summary>
        private Dictionary<char, int> cachedIndex;

        public string AssetPath { get; set; }

        public Version ReaderVersion
        {
            get { return new Version(1, 0, 0, 0); }
        }

        public Texture2D FontTexture
        {
            get { return this.fontTexture; }
        }

        public int LineSpacing
        {
            get { return this.lineSpacing; }
        }

        public float Spacing
        {
            get { return this.spacing; }
        }

        public Rectangle[] Glyphs
        {
            get { return this.glyphs; }
        }

        public Rectangle[] Cropping
        {
            get { return this.cropping; }
        }

        public Vector3[] Kerning
        {
            get { return this.kerning; }
        }

        public SpriteFont()
        {
            this.fontTexture = new Texture2D();
            this.cachedIndex = new Dictionary<char, int>();
        }

        public void Load(GraphicsDevice graphicsDevice, System.IO.Stream stream)
        {
            // The read order below is the asset format itself. Reading any count or value out of
            // order shifts every later read.
            using (BinaryReader reader = new BinaryReader(stream))
            {
                this.fontTexture.Graphics = graphicsDevice;
                this.fontTexture.Width = reader.ReadInt32();
                this.fontTexture.Height = reader.ReadInt32();
                this.fontTexture.Format = (PixelFormat)reader.ReadInt32();
                // The atlas has one face and one mip level, so Data is a [1][1] jagged array
                // holding the raw bytes as read.
                this.fontTexture.Levels = 1;
                
                int dataLength = reader.ReadInt32();
                this.fontTexture.Data = new byte[1][][];
                this.fontTexture.Data[0] = new byte[1][];
                this.fontTexture.Data[0][0] = reader.ReadBytes(dataLength);

                // Upload texture
                graphicsDevice.Textures.UploadTexture(this.fontTexture);

                // Each array is sized by the count that precedes it, so a count of zero leaves an
                // empty array rather than null.
                int glyphCounts = reader.ReadInt32();
                this.glyphs = new Rectangle[glyphCounts];
                for (int counter = 0; counter < glyphCounts; counter++)
                {
                    this.glyphs[counter] = reader.ReadRectangle();
                }

                int charactersCount = reader.ReadInt32();
                this.cropping = new Rectangle[charactersCount];
                for (int counter = 0; counter < charactersCount; counter++)
                {
                    this.cropping[counter] = reader.ReadRectangle();
                }

                int cropCount = reader.ReadInt32();
                this.characterMap = new char[cropCount];
                for (int counter = 0; counter < cropCount; counter++)
                {
                    this.characterMap[counter] = reader.ReadChar();
                }

                this.lineSpacing = reader.ReadInt32();
                this.spacing = reader.ReadSingle();

                int kerningsCount = reader.ReadInt32();
                this.kerning = new Vector3[kerningsCount];
                for (int counter = 0; counter < kerningsCount; counter++)
                {
                    this.kerning[counter] = reader.ReadVector3();
                }

                bool hasDefaultCharacter = reader.ReadBoolean();
                if (hasDefaultCharacter)
                {
                    this.defaultCharacter = reader.ReadChar();
                }
            }
        }

        public void Unload()
        {
            this.fontTexture.Unload();
            this.glyphs = null;
            this.cropping = null;
            this.kerning = null;
        }
        
        public int GetIndexForCharacter(char character)
        {
            if (this.cachedIndex.ContainsKey(character))
            {
                return this.cachedIndex[character];
            }

            // Buscamos en el mapa de caracteres los indices.
            for (int i = 0; i < this.characterMap.Length; i++)
            {
                if (this.characterMap[i] == character)
                {
                    this.cachedIndex.Add(character, i);
                    return i;
                }
            }

            if (this.defaultCharacter.HasValue)
            {
                char resultCharacter = this.defaultCharacter.Value;
                if (character != resultCharacter)
                {
                    // Unknown characters resolve to the default character's index, and the
                    // inequality check stops the recursion when the default itself is missing from
                    // the map. Neither path caches the unknown character, so it is searched again
                    // on every call.
                    return this.GetIndexForCharacter(resultCharacter);
                }
            }

            // Returned when there is no match and no usable default character.
            return 42;
        }

        public Vector2 MeasureString(string text)
        {
            // Null and empty strings both measure as zero, with no line height.
            if (string.IsNullOrEmpty(text))
            {
                return Vector2.Zero;
            }

            // Y starts at one line height and grows to the tallest cropping rectangle on the
            // current line.
            Vector2 result = Vector2.Zero;
            result.Y = this.lineSpacing;

            var finalMaxX = 0f;
            var numberOfLines = 0;
            var widths = 0f;
            var isFirstColumn = true;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r')
                {
                    continue;
                }

                if (text[i] == '\n')
                {
                    // A newline closes the line without the trailing spacing that the end adds,
                    // keeps the widest line in finalMaxX, and resets X and Y. Only the last line's
                    // measured height survives; earlier lines count as one lineSpacing each at the
                    // end.
                    result.X += System.Math.Max(widths, 0);
                    widths = 0f;
                    finalMaxX = System.Math.Max(result.X, finalMaxX);
                    result = Vector2.Zero;
                    result.Y = this.lineSpacing;
                    isFirstColumn = true;
                    numberOfLines++;
                    continue;
                }

                // Calculamos el kerning.  
                var kerningValues = this.kerning[this.GetIndexForCharacter(text[i])];
                if (isFirstColumn)
                {
                    // The first character of a line cannot start left of zero, so a negative X is
                    // clamped here. Later characters are not clamped.
                    kerningValues.X = System.Math.Max(kerningValues.X, 0);
                }
                else
                {
                    result.X += this.spacing + widths;
                }

                result.X += kerningValues.X + kerningValues.Y;
                widths = kerningValues.Z;
                Rectangle crop = this.Cropping[this.GetIndexForCharacter(text[i])];
                result.Y = System.Math.Max(result.Y, crop.Height);

                isFirstColumn = false;
            }

            result.X += System.Math.Max(widths, 0) + this.spacing;
            // Each newline adds one lineSpacing below the last line's height, and the width
            // becomes that of the widest line.
            result.Y += numberOfLines * this.lineSpacing;
            result.X = System.Math.Max(result.X, finalMaxX);
            return result;
        }
    }
}
