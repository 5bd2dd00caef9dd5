/*
 * Owns one FreeType library handle, which the constructor creates and the finalizer releases, and
 * opens font faces through it. When the argument names an existing file, the font is loaded
 * straight from disk. Otherwise it is looked up by face name among the Windows registry font
 * entries, and each candidate .ttf file is resolved against the system fonts folder.
 */
using Microsoft.Win32;
using SharpFont;
using System;
using WaveEngine.Framework;
using WaveEngine.Framework.Managers;

namespace WaveEditor.Exporter.Utils
{
    class FreeTypeManager
    {
        Library freeTypeLibrary;

        public Library FreeTypeLibrary
        {
            get { return freeTypeLibrary; }
        }

        public FreeTypeManager()
        {
            InitializeFreeType();
        }

        /// <summary>
        /// Releases the native library when the manager is collected. Faces returned by OpenFont
        /// belong to the caller and are not tracked here.
        /// </summary>
        ~FreeTypeManager()
        {
            ShutdownFreeType();
        }

        private RegistryKey OpenFontRegistryKey()
        {
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion\\Fonts");
        }

        void InitializeFreeType()
        {
            Library library = new Library();
            this.freeTypeLibrary = library;
        }
        void ShutdownFreeType()
        {
            freeTypeLibrary.Dispose();
            freeTypeLibrary = null;
        }
        string GetFontsDirectory()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts);
        }

        public Face OpenFont(string pathOrFaceName)
        {
            if (System.IO.File.Exists(pathOrFaceName))
            {
                return new Face(freeTypeLibrary, pathOrFaceName);
            }
            return OpenWindowsFont(pathOrFaceName);
        }

        public Face OpenWindowsFont(string searchedFaceName)
        {
            #region Find the font in registry (perform this only on windows systems)
            string fontDir = GetFontsDirectory();
            // Only a face with no style flags, meaning neither bold nor italic, is accepted.
            StyleFlags desiredStyleFlags = StyleFlags.None;
            RegistryKey fontsKey = this.OpenFontRegistryKey();
            string[] fontFiles = fontsKey.GetValueNames();

            // The comparer orders names by ascending length, so when searching for 'Sample', the
            // registry name 'Sample (TrueType)' is tried before 'Sample Bold (TrueType)'.
            Array.Sort<string>(fontFiles, ReverseStringLengthComparer.Default);

            foreach (string valueName in fontFiles)
            {
                if (valueName.StartsWith(searchedFaceName, StringComparison.CurrentCultureIgnoreCase))
                {
                    string fileName = (string)fontsKey.GetValue(valueName);
                    if (fileName.EndsWith(".ttf", StringComparison.CurrentCultureIgnoreCase))
                    {
                        string fontPath;
                        // A registry entry holds either a full path or a file name relative to the
                        // fonts folder.
                        if (System.IO.Path.IsPathRooted(fileName))
                        {
                            fontPath = fileName;
                        }
                        else
                        {
                            fontPath = ExportService.PathCombine(fontDir, fileName);
                        }

                        // A font file can hold several faces. This first open only reads the
                        // count; each index is then opened in turn and disposed unless it has the
                        // wanted style.
                        Face face = new Face(this.freeTypeLibrary, fontPath);
                        int faceCount = face.FaceCount;
                        face.Dispose();

                        for (int j = 0; j < faceCount; j++)
                        {
                            face = new Face(this.freeTypeLibrary, fontPath, j);
                            if (face.StyleFlags == desiredStyleFlags)
                            {
                                return face;
                            }
                            face.Dispose();
                        }
                    }
                }
            }
            #endregion

            // Reached when no registry entry, .ttf file or unstyled face matches the searched
            // name.
            throw new Exception("Font could not be found");
        }
    }
}
