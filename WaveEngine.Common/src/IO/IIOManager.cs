using System;

namespace WaveEngine.Common.IO
{
    /// <summary>
    /// Separates read-only packaged content from writable storage files.
    /// </summary>
    public interface IIOManager : IDisposable
    {        
        /// <summary>
        /// The base location that paths are resolved against.
        /// </summary>
        string Location { get; set; }

        #region Content methods

        /// <summary>
        /// Opens a content file.
        /// </summary>
        /// <param name="path">The file's path to open</param>
        /// <returns>Returns a stream to read the content file</returns>
        global::System.IO.Stream OpenContentFile(string path);

        /// <summary>
        /// Checks if a content file exists.
        /// </summary>
        /// <param name="path">The file's path to check</param>
        /// <returns>Returns true if it exist, otherwise returns false</returns>
        bool ExistsContentFile(string path);

        #endregion

        #region File methods

        /// <summary>
        /// Storage methods act on the writable area, not on the packaged content.
        /// </summary>
        bool ExistsStorageFile(string path);

        global::System.IO.Stream CreateStorageFile(string path);

        /// <summary>
        /// The FileMode decides whether a missing file is created or opened; see
        /// System.IO.FileMode.
        /// </summary>
        global::System.IO.Stream OpenStorageFile(string path, FileMode mode);

        /// <summary>
        /// This overload adds explicit FileAccess on top of the FileMode.
        /// </summary>
        global::System.IO.Stream OpenStorageFile(string path, FileMode mode, FileAccess access);

        void DeleteStorageFile(string path);

        /// <summary>
        /// Both paths are storage paths.
        /// </summary>
        void MoveStorageFile(string oldPath, string newPath);

        DateTimeOffset GetCreationTime(string path);

        /// <summary>
        /// Lists packaged content only, while GetFileNames searches storage.
        /// </summary>
        string[] GetContentFileNames(string path);

        string[] GetContentDirectories(string path);

        /// <summary>
        /// Takes a search pattern, not a directory path.
        /// </summary>
        string[] GetFileNames(string searchPattern);

        void CreateDirectory(string directoryName);

        void DeleteDirectory(string directoryName);

        bool DirectoryExists(string directoryName);

        /// <summary>
        /// Takes a search pattern, like GetFileNames.
        /// </summary>
        string[] GetDirectoryNames(string searchPattern);

        /// <summary>
        /// Read an image stream and return an array of bytes
        /// </summary>
        /// <param name="imageStream">Image stream</param>
        /// <param name="imageWidth">Output image width</param>
        /// <param name="imageHeight">Output image heigth</param>
        byte[] GetRGBABytes(global::System.IO.Stream imageStream, out int imageWidth, out int imageHeight);

        /// <summary>
        /// Save a picture to the device's gallery
        /// </summary>
        /// <param name="path">The file path</param>
        void SavePictureToLibrary(string path);

        /// <summary>
        /// Save a picture to the device's gallery
        /// </summary>
        /// <param name="fileName">The file name</param>
        /// <param name="fileStream">The file stream</param>
        void SavePictureToLibrary(string fileName, global::System.IO.Stream fileStream);

        #endregion
    }
}
