namespace WaveTestCore.Services.Interfaces
{
    /// <summary>
    /// File system operations kept behind an interface so each platform can supply its own.
    /// </summary>
    public interface IFileService
    {
        /// <summary>
        /// Reports whether a file exists at the given path.
        /// </summary>
        bool FileExist(string pathtofile);

        void WriteAllText(string path, string content);

        string ReadAllText(string path);

        /// <summary>
        /// Reports whether a directory exists at the given path.
        /// </summary>
        bool DirectoryExist(string path);

        string[] GetDirectories(string path);
        
        string[] GetDirectories(string path, string searchPattern);
        
        string[] GetFiles(string path, string searchPattern);
        
        /// <summary>
        /// Gives a directory for scratch files.
        /// </summary>
        string GetTemporaryDirectory();

        /// <summary>
        /// Creates the directory only if it is missing.
        /// </summary>
        void CreatePathIfNotExist(string path);

        /// <summary>
        /// Gets the files.
        /// </summary>
        /// <returns>The files.</returns>
        /// <param name="path">Path.</param>
        string[] GetFiles(string path);

        /// <summary>
        /// Copies a file
        /// </summary>
        /// <param name="sourceFileName">Source file name</param>
        /// <param name="destFileName">Target file name</param>
        /// <param name="overwrite">Overwrite flag</param>
        void CopyFile(string sourceFileName, string destFileName, bool overwrite);

        /// <summary>
        /// Resolves the file name relative to the running assembly's folder, not the working
        /// directory.
        /// </summary>
        string GetFullPathRelativeToExecutingAssemblyLocation(string filename);

        /// <summary>
        /// Returns the path to the parent directory.
        /// </summary>
        /// <returns>The parent directory.</returns>
        /// <param name="path"></param>
        string GetDirectoryName(string path);

        /// <summary>
        /// Deletes a file
        /// </summary>
        /// <param name="path"></param>
        void Delete(string path);
        
        /// <summary>
        /// Deletes a directory
        /// </summary>
        /// <param name="path"></param>
        /// <param name="recursive"></param>
        void DeleteDirectory(string path, bool recursive = false);

        /// <summary>
        /// Copies a directory
        /// </summary>
        /// <param name="sourceDirName">Source dir name</param>
        /// <param name="destDirName">Target dir name</param>
        /// <param name="overwrite">Overwrite flag</param>
        void DirectoryCopy(string sourceDirName, string destDirName, bool overwrite);

        /// <summary>
        /// Returns only the file name part of the path.
        /// </summary>
        string GetFileName(string path);

        string GetFileNameWithoutExtension(string path);

        /// <summary>
        /// Overloads join two, three, four or any number of path parts.
        /// </summary>
        string PathCombine(string path1, string path2, string path3);
        
        string PathCombine(string path1, string path2);
        string PathCombine(string path1, string path2, string path3, string path4);
        string PathCombine(params string[] paths);
        
    }
}
