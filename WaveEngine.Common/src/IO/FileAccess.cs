using System;

namespace WaveEngine.Common.IO
{
    /// <summary>
    /// The access a storage file is opened with; the values are those of System.IO.FileAccess.
    /// </summary>
    [Flags]
    public enum FileAccess
    {
        /// <summary>
        /// Read access.
        /// </summary>
        Read = 1,

        /// <summary>
        /// Write access.
        /// </summary>
        Write = 2,

        /// <summary>
        /// Read and write access.
        /// </summary>
        ReadWrite = 3,
    }
}
