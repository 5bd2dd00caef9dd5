using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Where the types of a WaveEngine assembly can be used.
    /// </summary>
    [Flags]
    public enum WaveAssemblyUsage
    {
        /// <summary>
        /// In the game framework.
        /// </summary>
        Framework = 1,

        /// <summary>
        /// In the editor.
        /// </summary>
        Editor = 2,
    }
}
