/*
 * Marks the assembly as invisible to COM and gives it a fixed GUID, and keeps the same metadata as
 * compile-time constants for code to read.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

[assembly: ComVisible(false)]
[assembly: Guid("d19ebaa9-1b6b-41f8-a42f-a5b0327f4f0f")]

namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyTitle = "WaveEditor.Exporter.Console Windows";
        internal const string AssemblyCompany = "Wave Engine";
        internal const string AssemblyDescription = "Windows";
        internal const string AssemblyVersion = "2.5.0.170";
        internal const string AssemblyCopyright = "Copyright (c) Wave Engine 2018";
        /// <summary>
        /// Must match the Guid attribute above, or the two drift apart.
        /// </summary>
        internal const string Guid = "d19ebaa9-1b6b-41f8-a42f-a5b0327f4f0f";
        internal const bool ComVisible = false;
    }
}
