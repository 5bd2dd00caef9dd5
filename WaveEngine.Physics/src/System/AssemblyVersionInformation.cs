/*
 * Sets the assembly's title, product, description and file version, and repeats that version as an
 * internal constant.
 */
using System.Reflection;

[assembly: AssemblyTitle("WaveEngine.Physics")]
[assembly: AssemblyProduct("WaveEngine.Physics")]
[assembly: AssemblyDescription("WaveEngine.Physics is a Physics2D and Physics3D give us an abstraction layer over the different physics that we can find in WaveEngine.")]
[assembly: AssemblyFileVersion("2.4.0.0000")]

namespace System
{
    internal static class AssemblyVersionInformation
    {
        /// <summary>
        /// Must be kept equal to AssemblyFileVersion by hand.
        /// </summary>
        internal const string Version = "2.4.0.0000";
    }
}
