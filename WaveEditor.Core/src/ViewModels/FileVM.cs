/*
 * Base view model for an asset backed by a file or folder on disk, wrapping a FileModel whose Path
 * holds the full location. Renaming goes through RenamePath, which moves the item on disk
 * immediately, keeps the original extension and then marks the path dirty. Static helpers validate
 * names, find a free numbered name and load models from disk, giving a model that has no Id a new
 * one and saving it back. Save writes through a temporary file before copying it over the target,
 * and reports failures both to the log and to the user. Subclasses supply deletion and moving
 * between folders.
 */
namespace WaveEditor.Core.ViewModels
{
    using System;
    using System.IO;
    using System.Linq;
    using WaveEngine.Framework.Models;
    using WaveEditor.Core.Helpers;
    using WaveEditor.Core.Services;
    using WaveEditor.Core.Messages;

    public abstract class FileVM<T> : BaseVM<T>, IFileVM, INamedItem where T : FileModel
    {
        // Some characters are not allowed in folder names, list them here 
        private static readonly char[] ForbiddenChars = { '\\', '/', '?', ':', '*', '<', '>', '#', '|', '%', '&', '"', '[', ']' };

        /// <summary>
        /// Name is read from this field, not derived from the model path.
        /// </summary>
        protected string name;
        protected DateTime modifiedDate;

        /// <summary>
        /// Gets or sets the model's Id (read from the model file).
        /// </summary>
        /// <value>
        /// The model's Id.
        /// </value>
        public string Id
        {
            get
            {
                return this.model?.Id;
            }

            set
            {
                if (this.model != null)
                {
                    this.model.Id = value;
                }
            }
        }

        public override T Model
        {
            get
            {
                return base.Model;
            }
            // Replacing the model keeps the current location: the old full path is read first and
            // then written onto the new model, overriding that model's own Path.
            set
            {
                string old = this.FullPath;
                base.Model = value;
                this.Model.Path = old;
            }
        }

        public virtual string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                // Renaming moves the file on disk at once and can throw if the target name already
                // exists, which leaves the name as it was.
                this.FullPath = RenamePath(this.FullPath, value);
                this.name = value;
                this.DirtyPath = true;
            }
        }

        /// <summary>
        ///  Gets or sets the modified date.
        /// </summary>
        /// <value>
        ///  Contains the last date-time of modification.
        /// </value>
        public DateTime ModifiedDate
        {
            get
            {
                return this.modifiedDate;
            }

            set
            {
                this.modifiedDate = value;
            }
        }

        public virtual string NameWithoutExtension
        {
            get
            {
                return Path.GetFileNameWithoutExtension(this.Name);
            }

            // The current extension is appended, so setting "b" on "a.png" renames the item to
            // "b.png".
            set
            {
                this.Name = value + this.Extension;
            }
        }

        /// <summary>
        /// Builds the new path in the same folder and appends the old extension unless name already
        /// ends with it, e.g. renaming folder/a.png to "b" gives b.png, and to "b.jpg" gives
        /// b.jpg.png. With moveFile false, only the path is computed. Otherwise an existing file or
        /// directory is moved and the new path returned, and an occupied target throws. When the
        /// path is unchanged or nothing exists there, the original path is returned.
        /// </summary>
        public static string RenamePath(string path, string name, bool moveFile = true)
        {
            string ext = Path.GetExtension(path);
            string folder = Path.GetDirectoryName(path);
            string newExt = Path.GetExtension(name);
            string renamedPath = FileUtils.PathCombine(folder, name);
            if (string.IsNullOrEmpty(newExt) || newExt != ext)
            {
                renamedPath += ext;
            }

            if (!moveFile)
            {
                return renamedPath;
            }

            if (path != renamedPath)
            {
                if (File.Exists(path))
                {
                    if (File.Exists(renamedPath) == false)
                    {
                        File.Move(path, renamedPath);
                        return renamedPath;
                    }

                    throw new ArgumentException("There is already a file with the same name");
                }

                if (Directory.Exists(path))
                {
                    if (Directory.Exists(renamedPath) == false)
                    {
                        Directory.Move(path, renamedPath);
                        return renamedPath;
                    }

                    throw new ArgumentException("There is already a directory with the same name");
                }
            }

            return path;
        }

        public string Extension
        {
            get
            {
                return Path.GetExtension(this.model.Path);
            }
        }

        public bool DirtyPath { get; set; }

        public virtual string FullPath
        {
            get
            {
                return this.model?.Path;
            }

            // Normalizes the value to a full path; writes are ignored while there is no model.
            protected set
            {
                if (this.model != null)
                {
                    this.model.Path = FileUtils.GetFullPath(value);
                }
            }
        }

        public string RelativePath
        {
            get
            {
                // Null when there is no path, for example when no model is set.
                if (this.FullPath != null)
                {
                    return FileUtils.GetRelativePath(this.FullPath, null);
                }

                return null;
            }
        }

        public object Thumb { get; set; }

        public FileVM(T model) : base(model)
        {
        }

        /// <summary>
        /// Rejects ".", "..", forbidden characters, surrogate characters and control characters,
        /// putting the first problem found into error; an empty name passes.
        /// </summary>
        public static bool CheckName(string name, out string error)
        {
            error = null;
            if (name == ".." || name == ".")
            {
                error = "Name cannot be '.' or '..'";
                return false;
            }

            foreach (char c in name)
            {
                if (ForbiddenChars.Contains(c))
                {
                    error = "Name cannot contain the characters: / ? : & \\ * \" < > | # % [ ]";
                    return false;
                }

                if (char.IsSurrogate(c) || char.IsHighSurrogate(c))
                {
                    error = "Name cannot contain surrogate characters";
                    return false;
                }

                if (char.IsControl(c))
                {
                    error = "Name cannot contain Unicode control characters.";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the name without its extension. While a file or folder with that name plus
        /// extension exists in folderPath, a two-digit counter starting at 01 is added, e.g. "Box"
        /// becomes "Box01", then "Box02" if that is also taken.
        /// </summary>
        public static string GetNewName(string name, string extension, string folderPath)
        {
            string tmpName = Path.GetFileNameWithoutExtension(name);

            int count = 1;
            string tmpPath = string.Empty;
            string newName = tmpName;
            tmpPath = FileUtils.PathCombine(folderPath, tmpName) + extension;

            if (File.Exists(tmpPath) || Directory.Exists(tmpPath))
            {
                do
                {
                    newName = string.Format("{0}{1:00}", tmpName, count++);
                    tmpPath = FileUtils.PathCombine(folderPath, newName) + extension;
                }
                while (File.Exists(tmpPath) || Directory.Exists(tmpPath));
            }

            return newName;
        }

        /// <summary>
        /// Returns default when the file is missing or fails to load, logging a warning. A model
        /// loaded without an Id gets a new GUID and is written back to the same file at once so
        /// that the Id persists.
        /// </summary>
        public static T GetModelFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                WaveEditorServices.LogService.WriteWarning(typeof(T).GetType().Name, $"File {filePath} does not exist");
                return default(T);
            }

            try
            {
                T model = WaveEditorServices.SerializationService.Deserialize<T>(filePath);
                if (string.IsNullOrEmpty(model.Id))
                {
                    model.Id = Guid.NewGuid().ToString();
                    WaveEditorServices.SerializationService.Serialize<T>(filePath, model);
                }

                return model;
            }
            catch (Exception ex)
            {
                WaveEditorServices.LogService.WriteWarning(typeof(T).GetType().Name, $"Could not load {typeof(T).Name} {filePath}");
                WaveEditorServices.LogService.WriteWarning(typeof(T).GetType().Name, ex.ToString());
            }

            return default(T);
        }

        /// <summary>
        /// Serializes to a temporary file named after this asset, then copies it over FullPath and
        /// deletes the temporary file, so a serialization failure leaves the existing file
        /// untouched. Errors are logged, shown to the user and reported by returning false.
        /// </summary>
        public virtual bool Save()
        {
            string tmpModel = FileUtils.PathCombine(Path.GetTempPath(), this.Name);
            bool result = false;
            try
            {
                WaveEditorServices.SerializationService.Serialize(tmpModel, this.Model);
                File.Copy(tmpModel, this.FullPath, true);
                File.Delete(tmpModel);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                string message = $"Could not save {typeof(T).Name} {this.Name}: {ex}";
                WaveEditorServices.LogService.Write(LogService.LogLevel.Error, this.GetType().Name, message);
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Error saving", message, UserPromptMessage.MessageType.Error));
            }

            return result;
        }

        /// <summary>
        /// Removes the file being represented in the disk.
        /// </summary>
        public abstract void Delete();

        public abstract void MoveTo(AssetFolderVM newParentFolder);
    }
}
