namespace System
{
    /// <summary>
    /// Assembly version information.
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyTitle = "WaveEditor.Exporter Windows";
        internal const string AssemblyCompany = "Wave Engine";
        internal const string AssemblyDescription = "Windows";
        internal const string AssemblyCopyright = "Copyright (c) Wave Engine 2018";
        /// <summary>
        /// These constants feed the assembly attributes. Changing Guid changes the type library ID
        /// used if the assembly is exposed to COM.
        /// </summary>
        internal const string Guid = "65c4f9b2-50a8-4003-b2b2-e586fb55113d";
        internal const bool ComVisible = false;
        internal const string AssemblyVersion = "2.5.0.170";
    }
}
