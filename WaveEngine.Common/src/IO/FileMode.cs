namespace WaveEngine.Common.IO
{
    /// <summary>
    /// How a storage file is opened; the values are those of System.IO.FileMode.
    /// </summary>
    public enum FileMode
    {
        /// <summary>
        /// Creates a new file; fails if it exists.
        /// </summary>
        CreateNew = 1,

        /// <summary>
        /// Creates a new file, overwriting an existing one.
        /// </summary>
        Create = 2,

        /// <summary>
        /// Opens an existing file.
        /// </summary>
        Open = 3,

        /// <summary>
        /// Opens a file, creating it when missing.
        /// </summary>
        OpenOrCreate = 4,

        /// <summary>
        /// Opens an existing file and empties it.
        /// </summary>
        Truncate = 5,

        /// <summary>
        /// Opens a file and seeks to its end, creating it when missing.
        /// </summary>
        Append = 6,
    }
}
