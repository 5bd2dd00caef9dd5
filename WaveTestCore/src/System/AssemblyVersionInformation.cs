/*
 * Holds the assembly version string as a compile-time constant for internal use.
 */
#pragma warning disable 1591

namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string Version = "2.3.0.0000";
    }
}
