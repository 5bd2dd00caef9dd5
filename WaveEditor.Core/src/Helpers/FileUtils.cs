using System;
using System.IO;

namespace WaveEditor.Core.Helpers
{
    /// <summary>
    /// A class to manage some file funcionalities.
    /// </summary>
    public class FileUtils
    {
        /// <summary>
        /// Absolute path to relative path.
        /// </summary>
        /// <param name="path">Absolute path.</param>
        /// <param name="root">Root for relative path reference. Default Project Root folder.</param>
        /// <returns>Relative path.</returns>
        public static string GetRelativePath(string path, string root = null)
        {
            // Used as the base URI; with no root given, the project's asset folder is the base.
            Uri result;
            if (string.IsNullOrEmpty(root))
            {
                var assetFolderUri = new Uri(WaveEditorServices.ProjectService.AssetFolder.FullPath);
                result = assetFolderUri;
            }
            else
            {
                result = new Uri(root);
            }

            // Throws UriFormatException when path is relative, because a Uri built from a string
            // needs it to be absolute.
            var absPath = new Uri(path);
            // Results depend on the base's trailing slash: with base "C:/a/b" and path
            // "C:/a/b/c.png" the result is "b/c.png", while with base "C:/a/b/" it is "c.png".
            var relPath = result.MakeRelativeUri(absPath);

            // MakeRelativeUri escapes characters such as spaces to "%20"; unescaping turns them
            // back into plain text.
            return Uri.UnescapeDataString(relPath.ToString());
        }

        /// <summary>
        /// Relative path to absolute path.
        /// </summary>
        /// <param name="path">Relative path.</param>
        /// <returns>Absolute path.</returns>
        public static string GetAbsolutPath(string path)
        {
            // Builds the path from the project's resources path, not from the asset folder that
            // GetRelativePath uses.
            return FileUtils.PathCombine(WaveEditorServices.ProjectService.CurrentProject.AbsoluteResourcesPath, path);
        }

        public static string GetFullPath(string relativePath)
        {
            // Relative paths resolve against the process's current directory.
            return Path.GetFullPath(relativePath).Replace('\\', '/');
        }

        /// <summary>
        /// Environment.CombinePath between two paths.
        /// </summary>
        /// <param name="path1">First path.</param>
        /// <param name="path2">Second path.</param>
        /// <returns>Combined path.</returns>
        public static string PathCombine(string path1, string path2)
        {
            // If path2 is rooted, Path.Combine discards path1.
            return Path.Combine(path1, path2).Replace('\\', '/');
        }

        /// <summary>
        /// Environment.CombinePath between three paths.
        /// </summary>
        /// <param name="path1">First path.</param>
        /// <param name="path2">Second path.</param>
        /// <param name="path3">Third path.</param>
        /// <returns>Combined path.</returns>
        public static string PathCombine(string path1, string path2, string path3)
        {
            return Path.Combine(path1, path2, path3).Replace('\\', '/');
        }

        /// <summary>
        /// Replaces the backslashes with forwardslashes.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Settled path.</returns>
        public static string ToForwardSlash(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// Replaces the forwardslashes with backslashes.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Settled path.</returns>
        public static string ToBackwardSlash(string path)
        {
            return path.Replace('/', '\\');
        }

        /// <summary>
        /// Copies until Read returns 0; output is not flushed and neither stream is closed.
        /// </summary>
        public static void CopyStream(Stream input, Stream output, int bufferSize = 1024)
        {
            // A bufferSize of zero or less makes reads return 0 or throw, so nothing gets copied.
            byte[] buffer = new byte[bufferSize];
            int bytes;
            while ((bytes = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytes);
            }
        }

        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            // The writer is not disposed, because disposing it would close the returned stream; it
            // writes UTF-8 with no byte order mark.
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewinds so the caller reads from the start.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Gets the path to the Resources folder.
        /// </summary>
        /// <param name="relativePath">Relative path.</param>
        /// <returns>Path.</returns>
        public static string GetResourcePath(string relativePath)
        {
            var theme = WaveEditorServices.ConfigurationService.GetPreferenceProperty("ColorTheme");
            // For example, a theme of "Dark" with "icon.png" gives
            // "./Resources/DarkTheme/icon.png".
            return string.Format("./Resources/{0}Theme/{1}", theme.ToString(), relativePath);
        }
    }
}
