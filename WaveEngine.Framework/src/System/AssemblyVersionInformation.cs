/*
 * Holds compile-time constants describing the assembly's title, description, identity and version;
 * because they are const, their values are embedded into any code that reads them when that code
 * is compiled.
 */
namespace System
{
    /// <summary>
    /// Auto generated version information class
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyTitle = "WaveEngine.Framework Windows";
        internal const string AssemblyCompany = "Wave Engine";
        internal const string AssemblyDescription = "Windows";
        internal const string AssemblyCopyright = "Copyright (c) Wave Engine 2018";
        internal const string Guid = "bcd1726f-4546-46f4-8a61-037e5f5b0606";
        internal const bool ComVisible = false;
        internal const string AssemblyVersion = "2.5.0.170";
    }
}
