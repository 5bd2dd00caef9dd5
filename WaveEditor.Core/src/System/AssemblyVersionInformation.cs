/*
 * Groups assembly metadata as internal constants, which attribute arguments can use because they
 * require compile-time values.
 */
using System;

namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyTitle = "WaveEditor Windows";
        internal const string AssemblyCompany = "Wave Engine";
        internal const string AssemblyDescription = "Windows";
        internal const string AssemblyCopyright = "Copyright (c) Wave Engine 2018";

        /// <summary>
        /// Stored as text because a const cannot hold a Guid struct.
        /// </summary>
        internal const string Guid = "77c87c92-50b0-11e5-885d-feff819cdc9f";

        internal const bool ComVisible = false;

        internal const string AssemblyVersion = "2.5.0.170";
    }
}
