/*
 * Holds the assembly metadata as compile-time constants in the System namespace, which makes them
 * valid as attribute arguments; because they are const, their values are copied into every place
 * that uses them.
 */
namespace System
{
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyTitle = "WaveEngine.Adapter Windows";
        internal const string AssemblyCompany = "Wave Engine";
        internal const string AssemblyDescription = "Windows";
        internal const string AssemblyCopyright = "Copyright (c) Wave Engine 2018";
        internal const string Guid = "490200db-c999-494c-979f-fd95227cf8cc";
        internal const bool ComVisible = false;
        internal const string AssemblyVersion = "2.5.0.170";
    }
}
