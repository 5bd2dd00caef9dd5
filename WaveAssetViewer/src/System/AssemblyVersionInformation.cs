using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Information about this assembly is defined by the following attributes. 

[assembly: AssemblyTitle("WaveAssetViewer Windows")]
[assembly: AssemblyCompany("Wave Engine")]
[assembly: AssemblyDescription("Windows")]
[assembly: AssemblyCopyright("Copyright (c) Wave Engine 2018")]

[assembly: AssemblyVersion("2.5.0.170")]

// The following GUID is for the ID of the typelib if this project is exposed to COM

[assembly: Guid("52da38c8-50b3-11e5-885d-feff819cdc9f")]
[assembly: ComVisible(false)]

namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyTitle = "WaveAssetViewer Windows";
        internal const string AssemblyCompany = "Wave Engine";
        internal const string AssemblyDescription = "Windows";
        internal const string AssemblyCopyright = "Copyright (c) Wave Engine 2018";
        internal const string Guid = "52da38c8-50b3-11e5-885d-feff819cdc9f";
        internal const bool ComVisible = false;
        internal const string AssemblyVersion = "2.5.0.170";
    }
}
