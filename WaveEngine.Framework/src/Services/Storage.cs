namespace WaveEngine.Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using WaveEngine.Common;
    using WaveEngine.Common.Helpers;
    using WaveEngine.Common.IO;
    using FileAccess = WaveEngine.Common.IO.FileAccess;
    using FileMode = WaveEngine.Common.IO.FileMode;

    /// <summary>
    /// Encapsulates the storage of application data files and folders.
    /// Currently it should be used for Content Files and user files and folders in the local storage.
    /// </summary>
    public sealed class Storage : Service
    {
        /// <summary>
        /// Set once by the constructor and never null afterwards. Every file operation of this
        /// service goes through it.
        /// </summary>
        private IIOManager io;
        /// <summary>
        /// Stays null until SetKnownTypes is called. The serializers are built with whatever value
        /// is here at the moment of each read or write.
        /// </summary>
        private IEnumerable<Type> knownTypes;
        /// <summary>
        /// Assigned only in Initialize. Read and ReadFromContent call it directly, so the service
        /// must be initialized before they are used.
        /// </summary>
        private Func<Type, Stream, object> reader;
        /// <summary>
        /// Assigned only in Initialize. Both Write overloads call it directly, so the service must
        /// be initialized first.
        /// </summary>
        private Action<Type, Stream, object> writer;

        /// <summary>
        /// Initializes a new instance of the <see cref="Storage" /> class.
        /// </summary>
        /// <param name="io">IO Manager</param>
        internal Storage(IIOManager io)
        {
            if (io == null)
            {
                throw new ArgumentNullException("io");
            }

            this.io = io;
        }

        #region Service Methods
        /// <summary>
        /// Initializes the service.
        /// </summary>
        protected override void Initialize()
        {
            // Builds a new DataContractSerializer on every call instead of caching one. This way a
            // later SetKnownTypes call takes effect on the next read without rebuilding anything.
            this.reader = (t, s) =>
            {
                var serializer = new DataContractSerializer(t, this.knownTypes);
                return serializer.ReadObject(s);
            };

            // Builds a new serializer for each write, for the same reason as the reader: the
            // current known types are picked up every time.
            this.writer = (t, s, o) =>
            {
                var serializer = new DataContractSerializer(t, this.knownTypes);
                serializer.WriteObject(s, o);
            };
        }

        /// <summary>
        /// Terminates the service.
        /// </summary>
        protected override void Terminate()
        {
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Set serializacion known types
        /// </summary>
        /// <param name="types">Collection of serializacion known types</param>
        public void SetKnownTypes(IEnumerable<Type> types)
        {
            // An empty sequence is accepted; only null is rejected.
            if (types == null)
            {
                throw new ArgumentNullException("types");
            }

            // The sequence is stored as given, not copied. Each new serializer sees its contents
            // as they are at that moment.
            this.knownTypes = types;
        }

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        /// <typeparam name="T">File type to delete</typeparam>
        public void Delete<T>()
        {
            // The file name is the short type name without its namespace. For example,
            // Write<Settings>(), Read<Settings>() and Delete<Settings>() all use the file
            // "Settings", so two types with the same short name share one file.
            this.Delete(typeof(T).Name);
        }

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        /// <param name="fileName">File name</param>
        public void Delete(string fileName)
        {
            if (string.IsNullOrEmpty("fileName"))
            {
                throw new ArgumentNullException("fileName");
            }

            this.io.DeleteStorageFile(fileName);
        }

        /// <summary>
        /// Determines whether the file is created
        /// </summary>
        /// <typeparam name="T">File type</typeparam>
        /// <returns>True if the file is created, false in other case</returns>
        public bool Exists<T>()
        {
            // Uses the same short-type-name convention as Read<T>() and Write<T>(), so it reports
            // whether Write<T>(value) has produced a file.
            return this.Exists(typeof(T).Name);
        }

        /// <summary>
        /// Determines whether the file is created
        /// </summary>
        /// <param name="path">File name</param>
        /// <returns>True if the file is created, false in other case</returns>
        public bool Exists(string path)
        {
            if (string.IsNullOrEmpty("path"))
            {
                throw new ArgumentNullException("path");
            }

            // Checks only the storage area. Files shipped as content are checked by
            // ExistsContentFile.
            return this.io.ExistsStorageFile(path);
        }

        /// <summary>
        /// Determines whether the directory is created
        /// </summary>
        /// <param name="path">Directory name</param>
        /// <returns>True if the directory is created, false in other case</returns>
        public bool DirectoryExists(string path)
        {
            if (string.IsNullOrEmpty("path"))
            {
                throw new ArgumentNullException("path");
            }

            return this.io.DirectoryExists(path);
        }

        /// <summary>
        /// Opens the content file.
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>Opened stream content file</returns>
        public Stream OpenContentFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            // Content files are addressed by their path within the packaged content. Storage files
            // live in a separate area that is reached through the OpenStorageFile overloads.
            return this.io.OpenContentFile(path);
        }

        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns><c>true</c> if the specified path exists; otherwise, <c>false</c>.</returns>
        public bool ExistsContentFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            return this.io.ExistsContentFile(path);
        }

        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns><c>true</c> if the specified path exists; otherwise, <c>false</c>.</returns>
        public bool ExistsStorageFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            return this.io.ExistsStorageFile(path);
        }

        /// <summary>
        /// Opens the content file.
        /// </summary>
        /// <param name="path">File name</param>
        /// <returns>Opened stream content file</returns>
        public Stream CreateStorageFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            return this.io.CreateStorageFile(path);
        }

        /// <summary>
        /// Creates the directory.
        /// </summary>
        /// <param name="directoryName">Directory name to create</param>
        public void CreateDirectory(string directoryName)
        {
            if (string.IsNullOrEmpty(directoryName))
            {
                throw new ArgumentNullException("path");
            }

            this.io.CreateDirectory(directoryName);
        }

        /// <summary>
        /// Opens the storage file.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <param name="mode">Mode.</param>
        /// <returns>Opened stream storage file</returns>
        public Stream OpenStorageFile(string path, FileMode mode)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            // The mode is passed through unchanged. Whether a missing file is created or reported
            // as an error depends on the mode chosen by the caller.
            return this.io.OpenStorageFile(path, mode);
        }

        /// <summary>
        /// Opens the storage file.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <param name="mode">Mode.</param>
        /// <param name="access">Access.</param>
        /// <returns>Opened stream storage file</returns>
        public Stream OpenStorageFile(string path, FileMode mode, FileAccess access)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            return this.io.OpenStorageFile(path, mode, access);
        }

        /// <summary>
        /// Deletes the storage file.
        /// </summary>
        /// <param name="path">File path</param>
        public void DeleteStorageFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            this.io.DeleteStorageFile(path);
        }

        /// <summary>
        /// Moves the storage file.
        /// </summary>
        /// <param name="oldPath">The old path file</param>
        /// <param name="newPath">The new path file</param>
        public void MoveStorageFile(string oldPath, string newPath)
        {
            if (string.IsNullOrEmpty(oldPath))
            {
                throw new ArgumentNullException("oldPath");
            }

            if (string.IsNullOrEmpty(newPath))
            {
                throw new ArgumentNullException("newPath");
            }

            this.io.MoveStorageFile(oldPath, newPath);
        }

        /// <summary>
        /// Gets an array with the content file names of the specified path
        /// </summary>
        /// <param name="path">Path</param>
        /// <returns>Content File Names</returns>
        public string[] GetContentFileNames(string path)
        {
            // Normalizes the path before the lookup. Examples: "\\Levels\\" becomes "Levels" and
            // then "Content/Levels"; "" or "/" becomes "Content"; "Content/Levels" is kept as is.
            // A null path fails here with NullReferenceException.
            path = path.Replace('\\', '/');
            path = path.Trim('/');
            path = string.IsNullOrWhiteSpace(path) ? "Content" : path;
            // StartsWith is an ordinal-free, culture-sensitive prefix test. Any path that already
            // begins with "Content" is left without the prefix.
            path = path.StartsWith("Content") ? path : "Content/" + path;

            return this.io.GetContentFileNames(path);
        }

        /// <summary>
        /// Gets the creation time of a file or directory in the packages path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The creation time.</returns>
        public DateTimeOffset GetCreationTime(string path)
        {
            if (string.IsNullOrEmpty("path"))
            {
                throw new ArgumentNullException("path");
            }

            return this.io.GetCreationTime(path);
        }

        /// <summary>
        /// Gets an array with the content directories of the specified path
        /// </summary>
        /// <param name="path">Path</param>
        /// <returns>Content Directory Names</returns>
        public string[] GetContentDirectories(string path)
        {
            // Same normalization as GetContentFileNames. For example, "Sounds/" becomes
            // "Content/Sounds" and an empty path becomes "Content".
            path = path.Replace('\\', '/');
            path = path.Trim('/');
            path = string.IsNullOrWhiteSpace(path) ? "Content" : path;
            path = path.StartsWith("Content") ? path : "Content/" + path;

            return this.io.GetContentDirectories(path);
        }

        /// <summary>
        /// Gets the file names that match the string provided
        /// </summary>
        /// <param name="searchPattern">Expression to search the file names</param>
        /// <returns>File names that match the search patter</returns>
        public string[] GetFileNames(string searchPattern)
        {
            // The pattern is passed through without a null or empty check, unlike most members of
            // this class.
            return this.io.GetFileNames(searchPattern);
        }

        /// <summary>
        /// Get the directories that match the string provided
        /// </summary>
        /// <param name="searchPattern">Expression to search the directories</param>
        /// <returns>Directories that match the search patter</returns>
        public string[] GetDirectoryNames(string searchPattern)
        {
            return this.io.GetDirectoryNames(searchPattern);
        }

        /// <summary>
        /// Create the storage directory.
        /// </summary>
        /// <param name="directoryName">Directory name</param>
        public void CreateStorageDirectory(string directoryName)
        {
            // Unlike CreateDirectory, this has no argument check and passes the name straight
            // through.
            this.io.CreateDirectory(directoryName);
        }

        /// <summary>
        /// Reads the file as a specified type.
        /// </summary>
        /// <typeparam name="T">File type</typeparam>
        /// <returns>File serialized</returns>
        public T Read<T>()
        {
            return this.Read<T>(typeof(T).Name);
        }

        /// <summary>
        /// Reads the file as a specified type.
        /// </summary>
        /// <typeparam name="T">File type</typeparam>
        /// <param name="fileName">File name</param>
        /// <returns>File serialized</returns>
        public T Read<T>(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // FileMode.Open with read access means a missing file is not created. The caller gets
            // whatever error the IO manager raises.
            using (var stream = this.io.OpenStorageFile(fileName, FileMode.Open, FileAccess.Read))
            {
                // The cast throws InvalidCastException when the stored root object is not a T.
                return (T)this.reader(typeof(T), stream);
            }
        }

        /// <summary>
        /// Reads the file as xml string.
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>File</returns>
        public async Task<string> ReadAsString(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // The file is read as text without being deserialized. The StreamReader uses its
            // default encoding detection, which falls back to UTF-8.
            using (var stream = this.io.OpenStorageFile(fileName, FileMode.Open, FileAccess.Read))
            {
                // The await sits inside the using block, so the stream stays open until the whole
                // file has been read.
                string result = await new StreamReader(stream).ReadToEndAsync();
                return result;
            }
        }

        /// <summary>
        /// Reads a content file as the type.
        /// </summary>
        /// <typeparam name="T">File type</typeparam>
        /// <param name="fileName">File name</param>
        /// <returns>File serialized</returns>
        public T ReadFromContent<T>(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // Read-only counterpart of Read<T>(string): content files are opened from the package,
            // not from storage.
            using (var stream = this.io.OpenContentFile(fileName))
            {
                return (T)this.reader(typeof(T), stream);
            }
        }

        /// <summary>
        /// Reads a content file as string.
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>File</returns>
        public async Task<string> ReadFromContentAsString(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // Reads raw content text. The stream stays open across the await for the same reason
            // as in ReadAsString.
            using (var stream = this.io.OpenContentFile(fileName))
            {
                string result = await new StreamReader(stream).ReadToEndAsync();
                return result;
            }
        }

        /// <summary>
        /// Writes to a file.
        /// </summary>
        /// <typeparam name="T">File type</typeparam>
        /// <param name="value">File values</param>
        public void Write<T>(T value)
        {
            // Uses the short type name of T, not of the runtime value, as the file name. This
            // keeps it matching Read<T>() even when a derived instance is passed.
            this.Write<T>(typeof(T).Name, value);
        }

        /// <summary>
        /// Writes to a file.
        /// </summary>
        /// <typeparam name="T">File type</typeparam>
        /// <param name="fileName">File name</param>
        /// <param name="value">File values</param>
        public void Write<T>(string fileName, T value)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // The storage file is created before the value is touched. A null value therefore
            // throws NullReferenceException at GetType after the file already exists.
            using (var stream = this.io.CreateStorageFile(fileName))
            {
                // Serializes with the runtime type of the value. When a derived instance is
                // written and later read with Read<Base>, the derived type must be among the known
                // types.
                this.writer(value.GetType(), stream, value);
            }
        }

        /// <summary>
        /// Save the picture to the library.
        /// </summary>
        /// <param name="fileName">Picture file name</param>
        public void SavePictureToLibrary(string fileName)
        {
            this.io.SavePictureToLibrary(fileName);
        }

        /// <summary>
        /// Moves the specified source file.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="destinationFile">The destination file.</param>
        public void Move(string sourceFile, string destinationFile)
        {
            // Unlike MoveStorageFile, this has no argument checks and forwards the paths as given.
            this.io.MoveStorageFile(sourceFile, destinationFile);
        }

        /// <summary>
        /// Gets the RGBA bytes from the given stream.
        /// </summary>
        /// <param name="imageStream">The image stream.</param>
        /// <param name="imageWidth">Width of the image.</param>
        /// <param name="imageHeight">Height of the image.</param>
        /// <returns>The decoded bytes</returns>
        internal byte[] GetRGBABytes(Stream imageStream, out int imageWidth, out int imageHeight)
        {
            // Both out values are produced by the IO manager together with the pixel array.
            return this.io.GetRGBABytes(imageStream, out imageWidth, out imageHeight);
        }

        #endregion
    }
}
