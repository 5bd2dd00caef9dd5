using System;
using System.Reflection;
using System.Runtime.InteropServices;

// The editor's assembly information, from AssemblyVersionInformation; the sign-in and about
// windows show the version.
[assembly: AssemblyTitle(AssemblyVersionInformation.AssemblyTitle)]
[assembly: AssemblyCompany(AssemblyVersionInformation.AssemblyCompany)]
[assembly: AssemblyDescription(AssemblyVersionInformation.AssemblyDescription)]
[assembly: AssemblyCopyright(AssemblyVersionInformation.AssemblyCopyright)]
[assembly: ComVisible(AssemblyVersionInformation.ComVisible)]
[assembly: Guid(AssemblyVersionInformation.Guid)]
[assembly: AssemblyVersion(AssemblyVersionInformation.AssemblyVersion)]
