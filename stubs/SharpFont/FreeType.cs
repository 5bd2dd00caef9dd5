// Stand-in for the SharpFont classes that WaveEditor.Exporter's font rasterizer and FontService call, over the
// FreeType functions in FreeTypeNative.cs: a library, a face opened from a font file (family,
// style, metrics, character size, glyph loading and kerning), its glyph slot and the rendered
// 8-bit coverage bitmap, and FreeType's fixed-point values.
using System;
using System.Runtime.InteropServices;

namespace SharpFont
{
    /// <summary>
    /// Glyph loading flags (FT_LOAD_*).
    /// </summary>
    [Flags]
    public enum LoadFlags
    {
        Default = 0,
        NoScale = 1,
        NoHinting = 2,
        Render = 4,
        ForceAutohint = 32,
    }

    /// <summary>
    /// The hinting target of glyph loading (FT_LOAD_TARGET_*).
    /// </summary>
    public enum LoadTarget
    {
        Normal = 0,
        Light = 1,
        Mono = 2,
    }

    /// <summary>
    /// Glyph rendering modes (FT_RENDER_MODE_*).
    /// </summary>
    public enum RenderMode
    {
        Normal = 0,
        Light = 1,
        Mono = 2,
    }

    /// <summary>
    /// Kerning modes (FT_KERNING_*).
    /// </summary>
    public enum KerningMode
    {
        Default = 0,
        Unfitted = 1,
        Unscaled = 2,
    }

    /// <summary>
    /// Face style flags (FT_STYLE_FLAG_*).
    /// </summary>
    [Flags]
    public enum StyleFlags
    {
        None = 0,
        Italic = 1,
        Bold = 2,
    }

    /// <summary>
    /// A FreeType error.
    /// </summary>
    public class FreeTypeException : Exception
    {
        public FreeTypeException(int error, string function)
            : base($"FreeType error {error} in {function}")
        {
            this.Error = error;
        }

        public int Error { get; private set; }
    }

    /// <summary>
    /// A 26.6 fixed-point value (pixels times 64).
    /// </summary>
    public struct Fixed26Dot6
    {
        public Fixed26Dot6(int value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Gets the raw value.
        /// </summary>
        public int Value { get; private set; }

        public static Fixed26Dot6 FromRawValue(int value)
        {
            return new Fixed26Dot6(value);
        }
    }

    /// <summary>
    /// A 16.16 fixed-point value.
    /// </summary>
    public struct Fixed16Dot16
    {
        public Fixed16Dot16(int value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Gets the raw value.
        /// </summary>
        public int Value { get; private set; }
    }

    /// <summary>
    /// A vector of raw 26.6 values.
    /// </summary>
    public struct FTVector
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// A vector of 26.6 values.
    /// </summary>
    public struct FTVector26Dot6
    {
        public Fixed26Dot6 X;
        public Fixed26Dot6 Y;
    }

    public static partial class FT
    {
        /// <summary>
        /// Multiplies by a 16.16 value: (a * b) / 0x10000, rounded.
        /// </summary>
        public static Fixed16Dot16 MulFix(int a, Fixed16Dot16 b)
        {
            return new Fixed16Dot16((int)FT_MulFix((IntPtr)a, (IntPtr)b.Value));
        }
    }

    /// <summary>
    /// A FreeType library instance.
    /// </summary>
    public class Library : IDisposable
    {
        public Library()
        {
            IntPtr library;
            FT.Check(FT.FT_Init_FreeType(out library), "FT_Init_FreeType");
            this.Reference = library;
        }

        internal IntPtr Reference { get; private set; }

        public void Dispose()
        {
            if (this.Reference != IntPtr.Zero)
            {
                FT.FT_Done_FreeType(this.Reference);
                this.Reference = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// A font face.
    /// </summary>
    public class Face : IDisposable
    {
        private readonly Library library;

        private IntPtr reference;

        public Face(Library library, string path)
            : this(library, path, 0)
        {
        }

        public Face(Library library, string path, int faceIndex)
        {
            this.library = library;
            FT.Check(FT.FT_New_Face(library.Reference, path, (IntPtr)faceIndex, out this.reference), "FT_New_Face");
        }

        public int FaceCount => (int)this.Record.NumFaces;

        public StyleFlags StyleFlags => (StyleFlags)(long)this.Record.StyleFlags;

        public string FamilyName => Marshal.PtrToStringAnsi(this.Record.FamilyName);

        public string StyleName => Marshal.PtrToStringAnsi(this.Record.StyleName);

        /// <summary>
        /// Gets the line height in font units.
        /// </summary>
        public short Height => this.Record.Height;

        public FTSize Size => new FTSize(this.Record.Size);

        public GlyphSlot Glyph => new GlyphSlot(this.Record.Glyph);

        private FT.FaceRec Record => Marshal.PtrToStructure<FT.FaceRec>(this.reference);

        public void SetCharSize(Fixed26Dot6 width, Fixed26Dot6 height, uint horizontalResolution, uint verticalResolution)
        {
            FT.Check(FT.FT_Set_Char_Size(this.reference, (IntPtr)width.Value, (IntPtr)height.Value, horizontalResolution, verticalResolution), "FT_Set_Char_Size");
        }

        public uint GetCharIndex(uint charCode)
        {
            return FT.FT_Get_Char_Index(this.reference, (UIntPtr)charCode);
        }

        public void LoadGlyph(uint glyphIndex, LoadFlags flags, LoadTarget target)
        {
            FT.Check(FT.FT_Load_Glyph(this.reference, glyphIndex, (int)flags | ((int)target << 16)), "FT_Load_Glyph");
        }

        /// <summary>
        /// Gets the kerning between two glyphs, in 26.6 values.
        /// </summary>
        public FTVector GetKerning(uint leftGlyph, uint rightGlyph, KerningMode mode)
        {
            FT.FTVectorRec kerning;
            FT.Check(FT.FT_Get_Kerning(this.reference, leftGlyph, rightGlyph, (uint)mode, out kerning), "FT_Get_Kerning");
            return new FTVector() { X = (int)kerning.X, Y = (int)kerning.Y };
        }

        /// <summary>
        /// Frees the face, unless its library is already done (FT_Done_FreeType frees the
        /// library's faces itself).
        /// </summary>
        public void Dispose()
        {
            if (this.reference != IntPtr.Zero && this.library.Reference != IntPtr.Zero)
            {
                FT.FT_Done_Face(this.reference);
            }

            this.reference = IntPtr.Zero;
        }
    }

    /// <summary>
    /// The active size of a face.
    /// </summary>
    public class FTSize
    {
        internal FTSize(IntPtr reference)
        {
            var record = Marshal.PtrToStructure<FT.SizeRec>(reference);
            this.Metrics = new SizeMetrics()
            {
                ScaleY = new Fixed16Dot16((int)record.YScale),
                Ascender = new Fixed26Dot6((int)record.Ascender),
            };
        }

        public SizeMetrics Metrics { get; private set; }
    }

    /// <summary>
    /// The metrics of a size.
    /// </summary>
    public class SizeMetrics
    {
        /// <summary>
        /// Gets the scale from font units to 26.6 pixels, vertically.
        /// </summary>
        public Fixed16Dot16 ScaleY { get; internal set; }

        public Fixed26Dot6 Ascender { get; internal set; }
    }

    /// <summary>
    /// The glyph slot of a face: the last loaded glyph.
    /// </summary>
    public class GlyphSlot
    {
        private readonly IntPtr reference;

        internal GlyphSlot(IntPtr reference)
        {
            this.reference = reference;
        }

        public FTBitmap Bitmap => new FTBitmap(this.Record.Bitmap);

        public int BitmapLeft => this.Record.BitmapLeft;

        public int BitmapTop => this.Record.BitmapTop;

        public FTVector26Dot6 Advance => new FTVector26Dot6()
        {
            X = new Fixed26Dot6((int)this.Record.Advance.X),
            Y = new Fixed26Dot6((int)this.Record.Advance.Y),
        };

        private FT.GlyphSlotRec Record => Marshal.PtrToStructure<FT.GlyphSlotRec>(this.reference);

        public void RenderGlyph(RenderMode mode)
        {
            FT.Check(FT.FT_Render_Glyph(this.reference, mode), "FT_Render_Glyph");
        }
    }

    /// <summary>
    /// A rendered glyph: one coverage byte a pixel, rows <see cref="Pitch"/> bytes apart.
    /// </summary>
    public class FTBitmap
    {
        internal FTBitmap(FT.BitmapRec record)
        {
            this.Width = (int)record.Width;
            this.Rows = (int)record.Rows;
            this.Pitch = record.Pitch;
            this.Buffer = record.Buffer;
        }

        public int Width { get; private set; }

        public int Rows { get; private set; }

        public int Pitch { get; private set; }

        public IntPtr Buffer { get; private set; }
    }
}
