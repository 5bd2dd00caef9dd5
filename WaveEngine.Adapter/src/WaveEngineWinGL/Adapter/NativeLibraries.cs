using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;

namespace WaveEngineWinGL.Adapter
{
    /// <summary>
    /// Loads the native libraries needed at runtime.
    /// </summary>
    public static class NativeLibraries
    {
        /// <summary>
        /// Loads the library.
        /// </summary>
        /// <param name="lpFileName">Name of the lp file.</param>
        /// <returns></returns>
        [DllImport("kernel32")]
        [SuppressUnmanagedCodeSecurity]
        static extern IntPtr LoadLibrary(string lpFileName);   // for Windows

        /// <summary>
        /// Initializes the <see cref="NativeLibraries"/> class.
        /// </summary>
        static NativeLibraries()
        {
            // The static constructor runs once, before first use of the class, so both libraries
            // are loaded before any member is reached.
            NativeLibraries.LoadNativeLibrary("wrap_oal.dll");
            NativeLibraries.LoadNativeLibrary("OpenAL32.dll");
        }

        /// <summary>
        /// Loads the native library.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        private static void LoadNativeLibrary(string fileName)
        {
            // Prefer a copy next to the entry executable; the embedded copy is only used when that
            // file is missing or fails to load.
            var fullFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), fileName);
            if (File.Exists(fullFileName))
            {
                if (NativeLibraries.LoadLibrary(fullFileName) != IntPtr.Zero)
                {
                    return;
                }
            }

            // Fall back to extracting the embedded copy into a new folder under the user's temp folder.
            var extractDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            fullFileName = Path.Combine(extractDirectory, fileName);
            var extracted = false;

            try
            {
                var currentType = typeof(NativeLibraries);
                string name;

                // The resource must match the process bitness, since a library of the other
                // architecture cannot be loaded.
                if (Environment.Is64BitProcess)
                {
                    name = currentType.Namespace + ".Libs.x64." + fileName;
                }
                else
                {
                    name = currentType.Namespace + ".Libs.x86." + fileName;
                }

                // FileMode.CreateNew in a freshly named folder ensures only this extraction is used,
                // never a file already present.
                Directory.CreateDirectory(extractDirectory);
                using (var destinationStream = new FileStream(fullFileName, FileMode.CreateNew, FileAccess.Write))
                {
                    Assembly.GetExecutingAssembly().GetManifestResourceStream(name).CopyTo(destinationStream);
                }

                extracted = true;
            }
            catch
            {
                // Do nothing, file can be locked.
            }

            // Runs only when extraction succeeded, so only the copy written above is loaded; the
            // result is not checked.
            if (extracted)
            {
                NativeLibraries.LoadLibrary(fullFileName);
            }
        }
    }
}
