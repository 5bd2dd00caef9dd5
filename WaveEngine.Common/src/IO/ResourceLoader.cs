using System.IO;
using System.Linq;
using System.Reflection;

namespace WaveEngine.Common.IO
{
    /// <summary>
    /// Reads resources embedded in an assembly.
    /// </summary>
    public static class ResourceLoader
    {
        /// <summary>
        /// Determines whether an embedded resource exists.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="name">The full resource name.</param>
        /// <returns><c>true</c> if the resource exists; otherwise, <c>false</c>.</returns>
        public static bool EmbeddedResourceExists(Assembly assembly, string name)
        {
            return assembly.GetManifestResourceNames().Contains(name);
        }

        /// <summary>
        /// Opens an embedded resource.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="name">The full resource name.</param>
        /// <returns>The resource stream, or null when the resource does not exist.</returns>
        public static Stream GetEmbeddedResourceStream(Assembly assembly, string name)
        {
            return assembly.GetManifestResourceStream(name);
        }

        /// <summary>
        /// Reads the bytes of an embedded resource.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="name">The full resource name.</param>
        /// <returns>The resource bytes.</returns>
        public static byte[] GetEmbeddedResourceData(Assembly assembly, string name)
        {
            using (Stream stream = GetEmbeddedResourceStream(assembly, name))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Reads an embedded text resource.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="name">The full resource name.</param>
        /// <returns>The resource text.</returns>
        public static string GetEmbeddedTextFile(Assembly assembly, string name)
        {
            using (StreamReader reader = new StreamReader(GetEmbeddedResourceStream(assembly, name)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
