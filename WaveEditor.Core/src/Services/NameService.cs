using System.Collections.Generic;
using System.IO;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Services
{
    /// <summary>
    /// Finds free names: for a new asset file in a folder, and for a new item in a list of names. A
    /// name that is taken gets a two-digit counter, as in "Name01", "Name02".
    /// </summary>
    public class NameService
    {
        /// <summary>
        /// Gets a file name, with the extension of the one asked for, that no file or folder of the
        /// folder has yet.
        /// </summary>
        /// <param name="fileName">The name asked for, with its extension ("MyMaterial.wmat").</param>
        /// <param name="folder">The folder.</param>
        /// <returns>The free name with its extension.</returns>
        public string NewAssetName(string fileName, AssetFolderVM folder)
        {
            string extension = Path.GetExtension(fileName);
            return AssetFolderVM.GetNewName(fileName, extension, folder.FullPath) + extension;
        }

        /// <summary>
        /// Gets a name that is not among the given names.
        /// </summary>
        /// <param name="name">The name asked for.</param>
        /// <param name="names">The names taken.</param>
        /// <returns>The free name.</returns>
        public string NewName(string name, List<string> names)
        {
            string newName = name;
            int count = 1;
            while (names.Contains(newName))
            {
                newName = string.Format("{0}{1:00}", name, count++);
            }

            return newName;
        }
    }
}
