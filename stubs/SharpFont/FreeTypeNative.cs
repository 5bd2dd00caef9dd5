// Stand-in for the FreeType binding that WaveEditor.Exporter's font rasterizer (FreeTypeManager,
// FreeTypeFontRasterizer) and FontService call: the FreeType 2 functions it needs, imported from
// Debian's libfreetype.so.6, and the record layouts of FreeType 2.10 and later (face, size,
// glyph slot, bitmap) that the wrappers read. FT_Long, FT_Pos and FT_Fixed are C longs, which are
// pointer-sized on Linux, so they are read as IntPtr.
using System;
using System.Runtime.InteropServices;

namespace SharpFont
{
    /// <summary>
    /// FreeType functions.
    /// </summary>
    public static partial class FT
    {
        private const string FreeTypeLibrary = "libfreetype.so.6";

        [DllImport(FreeTypeLibrary, EntryPoint = "FT_Init_FreeType")]
        internal static extern int FT_Init_FreeType(out IntPtr library);

        [DllImport(FreeTypeLibrary, EntryPoint = "FT_Done_FreeType")]
        internal static extern int FT_Done_FreeType(IntPtr library);

        [DllImport(FreeTypeLibrary, EntryPoint = "FT_New_Face")]
        internal static extern int FT_New_Face(IntPtr library, [MarshalAs(UnmanagedType.LPStr)] string path, IntPtr faceIndex, out IntPtr face);

        [DllImport(FreeTypeLibrary, EntryPoint = "FT_Done_Face")]
        internal static extern int FT_Done_Face(IntPtr face);

        [DllImport(FreeTypeLibrary, EntryPoint = "FT_Set_Char_Size")]
        internal static extern int FT_Set_Char_Size(IntPtr face, IntPtr charWidth, IntPtr charHeight, uint horizontalResolution, uint verticalResolution);

        [DllImport(FreeTypeLibrary, EntryPoint = "FT_Get_Char_Index")]
        internal static extern uint FT_Get_Char_Index(IntPtr face, UIntPtr charCode);

        [DllImport(FreeTypeLibrary, EntryPoint = "FT_Load_Glyph")]
        internal static extern int FT_Load_Glyph(IntPtr face, uint glyphIndex, int loadFlags);

        [DllImport(FreeTypeLibrary, EntryPoint = "FT_Render_Glyph")]
        internal static extern int FT_Render_Glyph(IntPtr slot, RenderMode renderMode);

        [DllImport(FreeTypeLibrary, EntryPoint = "FT_Get_Kerning")]
        internal static extern int FT_Get_Kerning(IntPtr face, uint leftGlyph, uint rightGlyph, uint kernMode, out FTVectorRec kerning);

        [DllImport(FreeTypeLibrary, EntryPoint = "FT_MulFix")]
        internal static extern IntPtr FT_MulFix(IntPtr a, IntPtr b);

        /// <summary>
        /// Throws when a FreeType call fails.
        /// </summary>
        /// <param name="error">The FreeType error code.</param>
        /// <param name="function">The called function.</param>
        internal static void Check(int error, string function)
        {
            if (error != 0)
            {
                throw new FreeTypeException(error, function);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct FTVectorRec
        {
            public IntPtr X;
            public IntPtr Y;
        }

        /// <summary>
        /// FreeType's FT_FaceRec continues past charmap with the driver, memory, stream, sizes
        /// list, autohint, extensions and internal fields, but this struct ends at Charmap, so it
        /// can only read the leading part of a face record from the pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct FaceRec
        {
            public IntPtr NumFaces;
            public IntPtr FaceIndex;
            public IntPtr FaceFlags;
            public IntPtr StyleFlags;
            public IntPtr NumGlyphs;
            public IntPtr FamilyName;
            public IntPtr StyleName;
            public int NumFixedSizes;
            public IntPtr AvailableSizes;
            public int NumCharmaps;
            public IntPtr Charmaps;
            public IntPtr GenericData;
            public IntPtr GenericFinalizer;
            public IntPtr BBoxXMin;
            public IntPtr BBoxYMin;
            public IntPtr BBoxXMax;
            public IntPtr BBoxYMax;
            public ushort UnitsPerEM;
            public short Ascender;
            public short Descender;
            public short Height;
            public short MaxAdvanceWidth;
            public short MaxAdvanceHeight;
            public short UnderlinePosition;
            public short UnderlineThickness;
            public IntPtr Glyph;
            public IntPtr Size;
            public IntPtr Charmap;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct SizeRec
        {
            public IntPtr Face;
            public IntPtr GenericData;
            public IntPtr GenericFinalizer;
            public ushort XPpem;
            public ushort YPpem;
            public IntPtr XScale;
            public IntPtr YScale;
            public IntPtr Ascender;
            public IntPtr Descender;
            public IntPtr Height;
            public IntPtr MaxAdvance;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct BitmapRec
        {
            public uint Rows;
            public uint Width;
            public int Pitch;
            public IntPtr Buffer;
            public ushort NumGrays;
            public byte PixelMode;
            public byte PaletteMode;
            public IntPtr Palette;
        }

        /// <summary>
        /// FreeType's FT_GlyphSlotRec continues after bitmap_top with the outline, subglyphs,
        /// control data, lsb/rsb deltas and internal fields, but this struct ends at BitmapTop, so
        /// it covers only the leading members of a slot.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct GlyphSlotRec
        {
            public IntPtr Library;
            public IntPtr Face;
            public IntPtr Next;
            public uint GlyphIndex;
            public IntPtr GenericData;
            public IntPtr GenericFinalizer;
            public IntPtr MetricsWidth;
            public IntPtr MetricsHeight;
            public IntPtr MetricsHoriBearingX;
            public IntPtr MetricsHoriBearingY;
            public IntPtr MetricsHoriAdvance;
            public IntPtr MetricsVertBearingX;
            public IntPtr MetricsVertBearingY;
            public IntPtr MetricsVertAdvance;
            public IntPtr LinearHoriAdvance;
            public IntPtr LinearVertAdvance;
            public FTVectorRec Advance;
            public uint Format;
            public BitmapRec Bitmap;
            public int BitmapLeft;
            public int BitmapTop;
        }
    }
}
