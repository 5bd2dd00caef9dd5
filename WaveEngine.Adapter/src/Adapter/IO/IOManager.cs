using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using WaveEngine.Common.IO;
using FileAccess = WaveEngine.Common.IO.FileAccess;
using FileMode = WaveEngine.Common.IO.FileMode;

namespace WaveEngine.Adapter.IO
{
    /// <summary>
    /// Desktop file access: content files are read from disk under <see cref="Location"/>, and
    /// storage files live in the user's isolated store, the same store the adapter keeps the
    /// device id in.
    /// </summary>
    public class IOManager : IIOManager
    {
        private IsolatedStorageFile store;

        private string location;

        /// <summary>
        /// Initializes a new instance of the <see cref="IOManager"/> class.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        public IOManager(Adapter adapter)
        {
            this.store = IsolatedStorageFile.GetUserStoreForDomain();
        }

        /// <summary>
        /// Gets or sets the folder that content paths are resolved against while no
        /// <see cref="Location"/> is set. Empty means the current directory.
        /// </summary>
        public static string DefaultLocation { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the folder that content paths are resolved against; setting null goes
        /// back to <see cref="DefaultLocation"/>.
        /// </summary>
        public string Location
        {
            get
            {
                return this.location ?? DefaultLocation;
            }

            set
            {
                this.location = value;
            }
        }

        /// <inheritdoc/>
        public Stream OpenContentFile(string path)
        {
            return File.OpenRead(this.ContentPath(path));
        }

        /// <inheritdoc/>
        public bool ExistsContentFile(string path)
        {
            return File.Exists(this.ContentPath(path));
        }

        /// <inheritdoc/>
        public string[] GetContentFileNames(string path)
        {
            return Directory.GetFiles(this.ContentPath(path));
        }

        /// <inheritdoc/>
        public string[] GetContentDirectories(string path)
        {
            return Directory.GetDirectories(this.ContentPath(path));
        }

        /// <inheritdoc/>
        public bool ExistsStorageFile(string path)
        {
            return this.store.FileExists(path);
        }

        /// <inheritdoc/>
        public Stream CreateStorageFile(string path)
        {
            return this.store.CreateFile(path);
        }

        /// <inheritdoc/>
        public Stream OpenStorageFile(string path, FileMode mode)
        {
            return this.store.OpenFile(path, (global::System.IO.FileMode)mode);
        }

        /// <inheritdoc/>
        public Stream OpenStorageFile(string path, FileMode mode, FileAccess access)
        {
            return this.store.OpenFile(path, (global::System.IO.FileMode)mode, (global::System.IO.FileAccess)access);
        }

        /// <inheritdoc/>
        public void DeleteStorageFile(string path)
        {
            this.store.DeleteFile(path);
        }

        /// <inheritdoc/>
        public void MoveStorageFile(string oldPath, string newPath)
        {
            this.store.MoveFile(oldPath, newPath);
        }

        /// <inheritdoc/>
        public DateTimeOffset GetCreationTime(string path)
        {
            return this.store.GetCreationTime(path);
        }

        /// <inheritdoc/>
        public string[] GetFileNames(string searchPattern)
        {
            return this.store.GetFileNames(searchPattern);
        }

        /// <inheritdoc/>
        public void CreateDirectory(string directoryName)
        {
            this.store.CreateDirectory(directoryName);
        }

        /// <inheritdoc/>
        public void DeleteDirectory(string directoryName)
        {
            this.store.DeleteDirectory(directoryName);
        }

        /// <inheritdoc/>
        public bool DirectoryExists(string directoryName)
        {
            return this.store.DirectoryExists(directoryName);
        }

        /// <inheritdoc/>
        public string[] GetDirectoryNames(string searchPattern)
        {
            return this.store.GetDirectoryNames(searchPattern);
        }

        /// <summary>
        /// Decodes an image into rows of R, G, B, A bytes, top row first.
        /// </summary>
        public byte[] GetRGBABytes(Stream imageStream, out int imageWidth, out int imageHeight)
        {
            using (var bitmap = new Bitmap(imageStream))
            {
                imageWidth = bitmap.Width;
                imageHeight = bitmap.Height;
                var data = bitmap.LockBits(new Rectangle(0, 0, imageWidth, imageHeight), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var bytes = new byte[imageWidth * imageHeight * 4];
                for (int y = 0; y < imageHeight; y++)
                {
                    Marshal.Copy(data.Scan0 + (y * data.Stride), bytes, y * imageWidth * 4, imageWidth * 4);
                }

                bitmap.UnlockBits(data);

                // Format32bppArgb keeps B, G, R, A in memory; swap blue and red.
                for (int i = 0; i < bytes.Length; i += 4)
                {
                    byte blue = bytes[i];
                    bytes[i] = bytes[i + 2];
                    bytes[i + 2] = blue;
                }

                return bytes;
            }
        }

        /// <summary>
        /// Copies a storage file into the user's pictures folder.
        /// </summary>
        public void SavePictureToLibrary(string path)
        {
            using (var stream = this.store.OpenFile(path, global::System.IO.FileMode.Open, global::System.IO.FileAccess.Read))
            {
                this.SavePictureToLibrary(Path.GetFileName(path), stream);
            }
        }

        /// <summary>
        /// Writes the stream into the user's pictures folder under the given file name.
        /// </summary>
        public void SavePictureToLibrary(string fileName, Stream fileStream)
        {
            string pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (string.IsNullOrEmpty(pictures))
            {
                pictures = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            Directory.CreateDirectory(pictures);
            using (var target = File.Create(Path.Combine(pictures, fileName)))
            {
                fileStream.CopyTo(target);
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.store.Dispose();
        }

        private string ContentPath(string path)
        {
            return Path.Combine(this.Location, path);
        }
    }
}
